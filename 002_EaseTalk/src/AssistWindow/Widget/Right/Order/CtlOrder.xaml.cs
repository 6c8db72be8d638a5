/*
 * Shows one order line of a trade as a WPF control: title, price times quantity, SKU, merchant
 * code, refund state, promotion, price adjustment, buyer rating with seller reply, goods weight
 * and a cancel link. The constructor copies the needed pieces out of the full trade data, and
 * InitUi fills the named elements once, collapsing any element that has no data. Click handlers
 * act through the chat desk, the weight manager and TradeClose. After a successful close, the
 * cached advanced trade data is dropped and the ancestor CtlTrades reloads the trade. The cancel
 * link stays disabled while a request is pending and is re-enabled through the dispatcher when the
 * user declines or the close fails.
 */
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using ErenLib.Wpf.Extensions;
using EaseTalk.AssistWindow.Widget.Right.Goods;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.AssistWindow.Widget.Right.Order.Data;
using EaseTalk.Common;
using EaseTalk.FenraTro;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.TopApi.TradeNs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static EaseTalk.Common.QnHelper;
using Top.Api.Domain;

namespace EaseTalk.AssistWindow.Widget.Right.Order
{
    /// <summary>
    /// CtlOrder.xaml 的交互逻辑
    /// </summary>
    public partial class CtlOrder : UserControl
    {
        private TopOrder _order;
        private string _sellerMainNick; //卖家店铺昵称
        private string _buyerMainNick; //买家店铺昵称
        /// <summary>
        /// Snapshot of the trade taken in the constructor; the goods info fields and _rate can be
        /// null when the trade data has no entry for this item or order, and InitUi checks for
        /// that.
        /// </summary>
        private BasicTradeData _basicTradeData;
        private AdvanceTradeData _advTradeData;
        private GoodsInfoBasic _basicGoodsInfo;
        private GoodsInfoAdvance _advGoodsInfo;
        private TradeRate _rate;
        private ChatDesk _desk;

        public CtlOrder(TopOrder order, FullTradeData fullTradeData, ChatDesk desk)
        {
            InitializeComponent();
            _desk = desk;
            _order = order;
            _sellerMainNick = fullTradeData.SellerMain;
            _buyerMainNick = fullTradeData.BuyerMain;
            _basicTradeData = fullTradeData.BscData;
            _advTradeData = fullTradeData.AdvData;
            // Goods info is looked up by item id, so a missing entry leaves both goods info fields
            // null.
            _basicGoodsInfo = fullTradeData.GetGoodsInfo(order.NumIid)?.BasicInfo;
            _advGoodsInfo = fullTradeData.GetGoodsInfo(order.NumIid)?.AdvanceInfo;
            _rate = fullTradeData.xGetTradeRate(order.Oid);
            _desk = desk;
            // InitUi reads every field above, so it must run after they are assigned.
            InitUi();
        }

        private void InitUi()
        {
            // An exception at any step is logged and skips the remaining steps, leaving those
            // elements as the XAML defines them.
            try
            {
                tbkTitle.Text = _order.Title;
                tblkGoodsNum.Text =  _order.Price.xRemoveUselessZeroAfterPoint() + "元*" + _order.Num;
                // A quantity above one is drawn in red so multi-piece orders stand out.
                if (_order.Num > 1)
                {
                    tblkGoodsNum.Foreground = Brushes.Firebrick;
                }
                if (_basicGoodsInfo != null)
                {
                    ctlImage.Init(_basicGoodsInfo.PicUrl, _basicGoodsInfo.SmartUrl(_desk.Seller), _desk);
                }

                if (string.IsNullOrEmpty(_order.SkuPropName))
                {
                    tblkSku.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tblkSku.Visibility = Visibility.Visible;
                    tblkSku.Text = _order.SkuPropName;
                    tblkSku.xCopyToClipboardOnRightClick(_order.SkuPropName);
                    // Clicking the SKU to jump to it is wired only while the trade waits for the
                    // seller to ship; InitUi runs once per control, so the handler is attached at
                    // most once.
                    if (_basicTradeData.StatusEnum == TradeStatus.WaitSellerSendGoods)
                    {
                        tblkSku.IsHoverHighlight = true;
                        tblkSku.ToolTip = "点击会在商品详情中自动跳转到此规格，方便发货查看。";
                        tblkSku.Click += (a, b) =>
                        {
                            var msg = $"规格颜色分类：{_order.SkuPropName}";
                            _desk.xClickInPage(msg);
                        };
                    }
                }

                if (_basicGoodsInfo != null && !string.IsNullOrEmpty(_basicGoodsInfo.OuterId))
                {
                    tblkOuterId.Text = @"商家编码：" + _basicGoodsInfo.OuterId;
                    tblkOuterId.xCopyToClipboardOnRightClick(_basicGoodsInfo.OuterId);
                }
                else
                {
                    tblkOuterId.Visibility = Visibility.Collapsed;
                }

                if (string.IsNullOrEmpty(_order.RefundStatus)) { tblkRefund.Visibility = Visibility.Collapsed; }
                else
                {
                    tblkRefund.Text = _order.RefundStatus;
                    tblkRefund.xCopyToClipboardOnRightClick(_order.RefundStatus);
                }

                // With no advanced trade data, prom is null and the promotion line is collapsed.
                var prom = _advTradeData?.GetPromotion(_order.Oid);
                if (string.IsNullOrEmpty(prom))
                {
                    tblkPromotion.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tblkPromotion.Text = prom;
                    tblkPromotion.xCopyToClipboardOnRightClick(prom);
                }

                // An AdjustFee that does not parse is logged and counts as 0, so the line is
                // hidden; for example "0.00" hides it and "-5.00" shows "改价：-5.00".
                double adjustFee = 0;
                try
                {
                    adjustFee = Convert.ToDouble(_order.AdjustFee);
                }
                catch (Exception ex)
                {

                    Log.Exception(ex);
                }
                if (adjustFee == 0)
                {
                    tblkAdjust.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tblkAdjust.Text = @"改价：" + _order.AdjustFee;
                    tblkAdjust.xCopyToClipboardOnRightClick(_order.AdjustFee);
                }

                // The rating line is hidden when there is no rate or its content is null.
                if (_rate?.Content == null)
                {
                    tblkBuyerRate.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Only "bad" and "neutral" results are shown in red.
                    if (_rate.Result == "bad" || _rate.Result == "neutral")
                    {
                        tblkBuyerRate.Foreground = Brushes.Red;
                    }
                    var txt = $"买家评价：{Tradewth(_rate)}";
                    // The system default-good text becomes empty brackets, content over 1000
                    // characters is cut to 1000 plus "...", and the tooltip and clipboard always
                    // keep the full content.
                    if (_rate.Content == "此评论方未及时做出评价。系统默认好评！" || string.IsNullOrEmpty(_rate.Content))
                        txt += $"[{""}]";
                    else if (_rate.Content.Length > 1000)
                    {
                        txt += $"[{_rate.Content.Substring(0, 1000)}...]";
                    }
                    else txt += $"[{_rate.Content}";
                    tblkBuyerRate.ToolTip = _rate.Content;
                    tblkBuyerRate.xCopyToClipboardOnRightClick(_rate.Content);
                    tblkBuyerRate.Text = txt;
                }

                // The seller reply is shown or hidden on its own, whether or not the rating line
                // is visible.
                if (string.IsNullOrEmpty(_rate?.Reply))
                {
                    tblkSellerReply.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tblkSellerReply.Visibility = Visibility.Visible;
                    tblkSellerReply.Text = "客服回复：" + _rate.Reply;
                    tblkSellerReply.ToolTip = _rate.Reply;
                    tblkSellerReply.xCopyToClipboardOnRightClick(_rate.Reply);
                }

                // With no goods info, the weight run is left empty.
                runWeight.Text = _basicGoodsInfo == null ? "" : GoodsWeightManager.GetWeightKgStringD(_sellerMainNick, _basicGoodsInfo.NumIid);

                // If a refund was applied, the link stays visible but disabled with an
                // explanation; otherwise it is shown only while the trade waits for the buyer to
                // pay.
                if (_order.IsRefundApplied())
                {
                    tblkCancel.Background = Brushes.WhiteSmoke;
                    lkCancel.IsEnabled = false;
                    runCancel.Text = "买家已申请退款，无法取消订单";
                }
                else if (!(_basicTradeData.StatusEnum == TradeStatus.WaitBuyerPay))
                {
                    tblkCancel.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
            }
        }

        /// <summary>
        /// Maps "good", "bad" and "neutral" to their labels; a null rate, empty result or any other
        /// code yields an empty string.
        /// </summary>
        private string Tradewth(TradeRate rate)
        {
            var result = "";
            if (rate != null && !string.IsNullOrEmpty(rate.Result))
            { 
                result = rate.Result == "good" ? "好评" : rate.Result == "bad" ? "差评" : rate.Result == "neutral" ? "中评" : "";
            }
            return result;
        }

        /// <summary>
        /// Cache for the ancestor lookup, filled on first use, so this control must already be in
        /// the visual tree when it is first read.
        /// </summary>
        private CtlTrades _parentCtlTradesDontUse;
        private CtlTrades ParentCtlTrades
        {
            get
            {
                if (_parentCtlTradesDontUse == null)
                {
                    _parentCtlTradesDontUse = this.xFindAncestor<CtlTrades>();
                }
                return _parentCtlTradesDontUse;
            }
        }
        private void Hyperlink_CancelTrade_Click(object sender, RoutedEventArgs e)
        {
            // Disabled before asking, so a second request cannot start while the dialog is open;
            // AskCancel turns it back on when the user declines or the close fails.
            lkCancel.IsEnabled = false;

            MsgBox.Ask("是否确定取消此订单？", AskCancel);
        }

        private void Hyperlink_EditWeight_Click(object sender, RoutedEventArgs e)
        {
            // Editing needs goods info and a passing Auth.QrIsAuthed check for the seller.
            if (sender is Hyperlink link && _basicGoodsInfo != null)
            {
                if (Auth.QrIsAuthed(_desk.Seller, true))
                {
                    var oldWeight = GoodsWeightManager.GetWeightKg(_desk.Seller, _basicGoodsInfo.NumIid).ToString();
                    // The validator returns an error text for negative or non-numeric input and
                    // null to accept.
                    var newWeightTxt = MsgBox.Confirm("修改商品重量(kg)", "千克重",
                        oldWeight, null,
                        txt =>
                        {
                            try
                            {
                                var d = Convert.ToDouble(txt);
                                if (d < 0)
                                {
                                    return "不能为负数";
                                }
                            }
                            catch (Exception)
                            {
                                return "不是数字";
                            }
                            return null;
                        });
                    // Nothing is saved when the result is null or equal to the old value's string;
                    // "1.50" against an old "1.5" still counts as a change.
                    if (newWeightTxt != null && newWeightTxt != oldWeight)
                    {
                        // -1 marks a failed parse, so only values of zero or more are stored.
                        var d = newWeightTxt.ToDoubleSafe(-1);
                        if (d >= 0)
                        {
                            GoodsWeightManager.SetWeightKg(_desk.Seller, _basicGoodsInfo.NumIid, d);
                            runWeight.Text = GoodsWeightManager.GetWeightKgStringD(d);
                            // Lets the enclosing trade control recompute its weight after this
                            // item's weight changes.
                            this.xFindAncestor<CtlOneTrade>()?.InitWeight();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// A single click opens the goods link in the page; a double click puts the link into the
        /// chat editor instead.
        /// </summary>
        private void TITLE_CLICK(object sender, RoutedEventArgs e)
        {
            _desk.xClickInPage(_order.GoodsUrl);
        }

        private void TITLE_DOUBLE_CLICK(object sender, RoutedEventArgs e)
        {
            _desk.Editor.SetText(_order.GoodsUrl);
        }

        /// <summary>
        /// The preview event runs on every press of the SKU, so goods knowledge is shown by the
        /// ancestor CtlTrades whether or not the SKU jump is wired.
        /// </summary>
        private void TblkSku_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var p = this.xFindAncestor<CtlTrades>();
            if (p != null)
            {
                p.ShowGoodsKnowledge(_order.NumIid);
            }
        }

        private void AskCancel(bool ans)
        {
            if (!ans)
            {
                EnableCancelBtnOnMainThread();
                return;
            }
            // On success, the cached advanced data for the trade is removed and the parent reloads
            // it; the link is not re-enabled, since the reload rebuilds the order list.
            TradeClose.Close(_sellerMainNick, _order.Oid, a =>
            {
                if (a)
                {
                    //更新UI
                    AdvanceTradeDataManager.RemoveWhenUpdateMemoOK(_basicTradeData.Tid);
                    ParentCtlTrades.ForceReload(_basicTradeData.Tid);
                }
                else
                {
                    MsgBox.ShowError("可能发生了错误，请重试");
                    EnableCancelBtnOnMainThread();
                }
            });
        }

        private void EnableCancelBtnOnMainThread()
        {
            // Runs through the dispatcher so both the dialog callback and the close callback can
            // call it.
            DispatcherEx.xInvoke(() => { lkCancel.IsEnabled = true; });
        }
    }
}
