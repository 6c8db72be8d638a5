/*
 * Builds and runs a WPF card for one trade. The constructor stores the trade data and chat desk,
 * then InitUI fills in the basic info, the status, payment and postage texts, and one CtlOrder row
 * per order. The card's event handlers act on the same _trade and _desk: they open trade pages,
 * confirm postage changes, close the trade or extend its receipt time, edit the seller memo, and
 * hand address, logistics or rating text to the desk's editor. The hosting RightPanel and
 * CtlTrades are found by walking up the visual tree on first use and then cached, so they resolve
 * only once the card is attached. The logistics trace is fetched on a background task, and the
 * result is dropped if the desk's seller changed in the meantime.
 */
using EaseTalk.Asset;
using EaseTalk.AssistWindow.Widget.Bottom;
using EaseTalk.AssistWindow.Widget.Right.Order.Data;
using EaseTalk.Common;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.TopApi.TradeNs;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using ErenLib.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EaseTalk.AssistWindow.Widget.Right.Order
{
    public partial class CtlOneTrade : UserControl
    {
        /// <summary>
        /// Copies of the trade's seller and buyer main accounts, taken at construction; _sellerMain
        /// is passed to the memo editor when it opens.
        /// </summary>
        private string _sellerMain, _buyerMain;
        /// <summary>
        /// The chat desk the card acts through: its seller names go into trade API calls, and its
        /// Editor receives text from the card.
        /// </summary>
        private ChatDesk _desk;
        /// <summary>
        /// The trade shown by the card; the Init steps read it, and UpdatePostFee and
        /// RemindBuyerWait write results back into its BscData.
        /// </summary>
        private FullTradeData _trade;
        /// <summary>
        /// Backing cache for RightPanel; read it only through the property, which fills it on first
        /// use.
        /// </summary>
        private RightPanel _rpDontUse;
        public RightPanel RightPanel
        {
            get
            {
                // Looked up on demand rather than in the constructor, because the card has no
                // ancestors until it is placed in the tree; a null result is not cached, so a
                // later access tries again.
                if ( _rpDontUse == null )
                {
                    _rpDontUse = this.xFindAncestor<RightPanel>();
                }

                return _rpDontUse;
            }
        }
        /// <summary>
        /// Backing cache for ParentCtlTrades, filled the same lazy way as the RightPanel cache.
        /// </summary>
        private CtlTrades _parentCtlTradesDontUse;

        /// <summary>
        /// Set by a double click on the address image so that the pending delayed single-click
        /// action skips its own work.
        /// </summary>
        private bool _isDoubleClick = false;

        /// <summary>
        /// The trade and desk must be stored before InitUI runs, because every Init step reads
        /// them.
        /// </summary>
        public CtlOneTrade(FullTradeData t, ChatDesk desk)
        {
            InitializeComponent();
            _trade = t;

            _sellerMain = t.SellerMain;
            _buyerMain = t.BuyerMain;
            _desk = desk;

            InitUI();
        }

        /// <summary>
        /// Public so the whole card can be refilled from _trade after its data changes; each step
        /// overwrites the controls it owns.
        /// </summary>
        public void InitUI()
        {
            InitBasicInfo();
            InitStatus();
            InitOrders();
        }

        private void InitOrders()
        {

            // Clearing first stops a repeated InitUI call from appending a second set of order
            // rows.
            lstOrder.Items.Clear();
            bool isFirstOrder = true;

            // Every order after the first gets a 1-pixel light gray top border, which draws a
            // divider between rows. With three orders, rows two and three get the line and row one
            // has none.
            foreach ( TopOrder o in _trade.BscData.Orders )
            {
                CtlOrder ctlOrder = new CtlOrder(o, _trade, _desk);

                if ( !isFirstOrder )
                {
                    ctlOrder.BorderBrush = Brushes.LightGray;
                    ctlOrder.BorderThickness = new Thickness(0, 1, 0, 0);
                }
                else
                {
                    isFirstOrder = false;
                }

                lstOrder.Items.Add(ctlOrder);
            }
        }

        private void InitStatus()
        {
            runStatus.Text = _trade.BscData.StatusDesc;

            // Payment arrives as text. An empty value becomes "0", so the pay[0] check cannot
            // index an empty string. A value such as ".5" gets a leading zero and becomes "0.5"
            // before trailing zeros are trimmed.
            string pay = _trade.BscData.Payment;
            if ( string.IsNullOrEmpty(pay) ) pay = "0";
            if ( pay[0] == '.' ) pay = "0" + pay;
            runPayment.Text = pay.xRemoveUselessZeroAfterPoint();
            // Price editing stays enabled only while the buyer has not paid; in any other status
            // the link turns orange and is disabled.
            if ( _trade.BscData.StatusEnum != TradeStatus.WaitBuyerPay )
            {
                lkPayment.Foreground = Brushes.Orange;
                lkPayment.IsEnabled = false;
            }
            else
            {
                lkPayment.ToolTip = "点击修改订单价格";
            }

            // Same normalisation as the payment: empty becomes "0", and a leading dot gets a zero.
            string postFee = _trade.BscData.PostFee;
            if (string.IsNullOrEmpty(postFee)) postFee = "0";
            if ( postFee[0] == '.' ) postFee = "0" + postFee;
            postFee = postFee.xRemoveUselessZeroAfterPoint();
            string postAndFee = "+邮费" + postFee;
            // A zero postage number overrides the shipping type and shows free postage. Otherwise
            // the shipping type picks the label. ems and free ignore the fee amount, and an
            // unrecognised type keeps the default "+邮费" plus fee text built above.
            if (_trade.BscData.PostFeeNum == 0)
            {
                postAndFee = "包邮";
            }
            else if (_trade.BscData.ShippingType == "post")
            {
                postAndFee = "+邮费" + postFee;
            }
            else if ( _trade.BscData.ShippingType == "express" )
            {
                postAndFee = "+快递" + postFee;
            }
            else if (_trade.BscData.ShippingType == "ems")
            {
                postAndFee = "邮政EMS";
            }
            else if (_trade.BscData.ShippingType == "postextra")
            {
                postAndFee = "平邮补差" + postFee;
            }
            else if (_trade.BscData.ShippingType == "free")
            {
                postAndFee = "卖家承担运费";
            }

            runPostFee.Text = postAndFee;
            // The postage link works only when the trade allows postage changes and the fee is
            // above zero; otherwise the link is disabled and its hint text is collapsed.
            if (_trade.BscData.CanModiPost && _trade.BscData.PostFeeNum > 0)
            {
                lkPostFee.ToolTip = "修改邮费";
            }
            else
            {
                lkPostFee.IsEnabled = false;
                tbkChangePostFee.Visibility = Visibility.Collapsed;
            }

            // The single action link changes meaning with the status, and
            // CloseTrade_OrRemindBuyerPay switches on the same three statuses; any other status
            // hides the link.
            switch ( _trade.BscData.StatusEnum )
            {
                case TradeStatus.WaitBuyerPay:
                    runFunc.Text = "付款催单";
                    break;
                case TradeStatus.WaitSellerSendGoods:
                    runFunc.Text = "关闭订单";
                    break;
                case TradeStatus.WaitBuyerConfirmGoods:
                    runFunc.Text = "延长收货";
                    break;
                default:
                    tbkFunc.Visibility = Visibility.Collapsed;
                    break;
            }

            // The address-change entry is visible only while the trade waits for the seller to
            // ship.
            tbkChangeAddr.xIsVisible(_trade.BscData.StatusEnum == TradeStatus.WaitSellerSendGoods);

        }

        private void InitBasicInfo()
        {
            InitCreateTime();
            InitTid();
            InitPic();
            InitMemo();
            InitPromotion();
            InitWeight();
        }

        public void InitWeight()
        {
            // A negative Weight marks an unknown weight; zero or more is shown with its
            // description.
            if ( _trade.Weight >= 0 )
            {
                tbkWeight.Text = "重量:" + _trade.WeightDesc;
                tbkWeight.ToolTip = "重量：点击刷新";
            }
            else
            {
                tbkWeight.Text = "重量未知";
                tbkWeight.ToolTip = "点击获取重量";
            }
        }

        /// <summary>
        /// Maps seller flag values 1 to 5 to their own flag images; 0 and any other value,
        /// negatives included, fall back to imgFlag0.
        /// </summary>
        private BitmapImage GetImgFlag(int flag)
        {
            BitmapImage src = null;
            switch ( flag )
            {
                case 1:
                    src = AssetImageHelper.GetWpfImage(AssetImageEnum.imgFlag1);
                    break;
                case 2:
                    src = AssetImageHelper.GetWpfImage(AssetImageEnum.imgFlag2);
                    break;
                case 3:
                    src = AssetImageHelper.GetWpfImage(AssetImageEnum.imgFlag3);
                    break;
                case 4:
                    src = AssetImageHelper.GetWpfImage(AssetImageEnum.imgFlag4);
                    break;
                case 5:
                    src = AssetImageHelper.GetWpfImage(AssetImageEnum.imgFlag5);
                    break;

                default:
                    src = AssetImageHelper.GetWpfImage(AssetImageEnum.imgFlag0);
                    break;
            }

            return src;
        }

        /// <summary>
        /// The desk's seller is captured before the background fetch. If the desk has switched to
        /// another seller by the time the trace returns, the result is discarded rather than handed
        /// to the editor under a different seller.
        /// </summary>
        private async void ImgLogis_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string seller = _desk.Seller;
            string trace = await Task.Factory.StartNew(() => GetLogisticsTrace());

            if ( seller == this._desk.Seller )
            {
                // A left click passes the trace to the editor's Focus call and a right click
                // passes it to ShowAtCursor; other buttons do nothing.
                if ( e.ChangedButton == MouseButton.Left )
                {
                    _desk.Editor.Focus(trace, true, true);
                }
                else if ( e.ChangedButton == MouseButton.Right )
                {
                    _desk.Editor.ShowAtCursor(trace);
                }
            }

        }

        /// <summary>
        /// Runs on a background task started by ImgLogis_MouseDown. Trades still awaiting payment
        /// or shipment get a fixed text with no lookup; every other status asks LogisHelper, using
        /// the trade id and the desk's seller names.
        /// </summary>
        private string GetLogisticsTrace()
        {
            string logisticsTrace = null;
            TradeStatus tradeStatus = _trade.BscData.StatusEnum;
            if ( tradeStatus == TradeStatus.WaitBuyerPay || tradeStatus == TradeStatus.WaitSellerSendGoods )
            {
                logisticsTrace = "未发货，无物流消息";
            }
            else
            {
                logisticsTrace = LogisHelper.GetLogisticsTrace(_trade.Tid, _desk.SellerMainNick, _desk.Seller);
            }

            return logisticsTrace;
        }

        /// <summary>
        /// Builds a multi-line tooltip of the pay, ship, create, end and modified times, skipping
        /// any left at DateTime.MinValue. Each entry is a relative description plus a
        /// minute-precision timestamp, with blank lines between entries.
        /// </summary>
        private void InitCreateTime()
        {
            string pay = "";

            if ( _trade.BscData.PayTime != DateTime.MinValue )
            {
                pay = pay + "付款时间: " + _trade.BscData.PayTime.xGetBatTimeElapseDesc() + "\r\n" +
                    _trade.BscData.PayTime.ToString("yyyy-MM-dd HH:mm") + "\r\n" + Environment.NewLine + Environment.NewLine;
            }

            if ( _trade.BscData.ConsignTime != DateTime.MinValue )
            {
                pay = pay + "发货时间: " + _trade.BscData.ConsignTime.xGetBatTimeElapseDesc() + "\r\n" +
                    _trade.BscData.ConsignTime.ToString("yyyy-MM-dd HH:mm") + "\r\n" + Environment.NewLine + Environment.NewLine;
            }

            if ( _trade.BscData.CreateTime != DateTime.MinValue )
            {
                pay = pay + "创建时间: " + _trade.BscData.CreateTime.xGetBatTimeElapseDesc() + "\r\n" +
                    _trade.BscData.CreateTime.ToString("yyyy-MM-dd HH:mm") + "\r\n" + Environment.NewLine + Environment.NewLine;
            }

            if ( _trade.BscData.EndTime != DateTime.MinValue )
            {
                pay = pay + "结束时间: " + _trade.BscData.EndTime.xGetBatTimeElapseDesc() + "\r\n" +
                    _trade.BscData.EndTime.ToString("yyyy-MM-dd HH:mm") + "\r\n" + Environment.NewLine + Environment.NewLine;
            }

            if ( _trade.BscData.ModifiedTime != DateTime.MinValue )
            {
                pay = pay + "修改时间: " + _trade.BscData.ModifiedTime.xGetBatTimeElapseDesc() + "\r\n" +
                    _trade.BscData.ModifiedTime.ToString("yyyy-MM-dd HH:mm") + "\r\n";
            }

            // Trim removes the line breaks left after the last entry; for example, when only the
            // create time is set, the tooltip ends at its timestamp.
            pay = pay.Trim();

            // The visible label always uses the create time, even when it is DateTime.MinValue and
            // so is left out of the tooltip.
            runShortTime.Text = _trade.BscData.CreateTime.xGetBatTimeElapseDesc() + "创建";
            runDetailTime.Text = _trade.BscData.CreateTime.ToString("yyyy-MM-dd HH:mm");
            tbkTime.ToolTip = pay;
            tbkTime.xCopyToClipboardOnRightClick(pay);
            // When AdvData is null the flag defaults to false and the image is hidden.
            imgTradeFrom.xIsVisible(_trade.AdvData?.IsJuHuaShuan??false);
            imgCod.xIsVisible(_trade.BscData.IsCod );
        }

        private void InitTid()
        {
            string tid = this._trade.BscData.Tid.ToString();
            tbkTid.Text = tid;
            tbkTid.ToolTip = "订单号 右键获取";
            tbkTid.xCopyToClipboardOnRightClick(tid);
            // The rating text shows only for finished trades, and the ask-rate link shows only
            // when the buyer has not yet rated.
            bool isTradeFinished = _trade.BscData.StatusEnum == TradeStatus.TradeFinished;
            tbkRateDesc.xIsVisible(isTradeFinished);
            tbkAskRate.xIsVisible(isTradeFinished && !_trade.BscData.BuyerRate);
            if ( isTradeFinished )
            {
                tbkRateDesc.Text = _trade.BscData.GetEvalStr();
            }
        }

        private void InitPic()
        {
            string txt = null;

            // The address detail goes into both the tooltip and the image's Tag. ImgAddr_MouseDown
            // reads the Tag, so clicks on the image act only when it holds text.
            if ( _trade.AdvData != null && _trade.AdvData.Reciever != null )
            {
                txt = $"地址: {_trade.AdvData.Reciever.GetDetail()}";
                this.imgAddr.Tag = _trade.AdvData.Reciever.GetDetail();
            }
            else
            {
                txt = "右键获取收货地址";
            }

            imgAddr.ToolTip = txt ?? "";

            imgLogis.xIsVisible( _trade.BscData.HasLogis );
            imgLogis.ToolTip = "物流消息 右键获取";
        }

        private void InitMemo()
        {
            // The buyer message, seller memo and invoice texts are each hidden when empty or when
            // AdvData is null. When shown, line breaks are removed for display, while the
            // right-click copy keeps the original text.
            string buyerMsg = _trade.AdvData?.BuyerMessage;
            if ( string.IsNullOrEmpty(buyerMsg) )
            {
                tbkBuyerMsg.Visibility = Visibility.Collapsed;
            }
            else
            {
                tbkBuyerMsg.Visibility = Visibility.Visible;
                tbkBuyerMsg.Text = "留言: " + buyerMsg.xRemoveLineBreak();
                tbkBuyerMsg.xCopyToClipboardOnRightClick(buyerMsg);
            }

            string sellerMemo = _trade.AdvData?.SellerMemo;
            if ( string.IsNullOrEmpty(sellerMemo) )
            {
                grdMemo.Visibility = Visibility.Collapsed;
            }
            else
            {
                grdMemo.Visibility = Visibility.Visible;
                tbkMemo.Text = "备忘: " + sellerMemo.xRemoveLineBreak();
                tbkMemo.ToolTip = sellerMemo + "\r\n编辑";
                tbkMemo.xCopyToClipboardOnRightClick(sellerMemo);
                // The flag image is set only when a memo exists, because otherwise the whole memo
                // grid is collapsed.
                imgMemoFlag.Source = GetImgFlag(_trade.BscData.SellerFlag);
            }

            string invoice = _trade.AdvData?.InvoiceName;
            if ( string.IsNullOrEmpty(invoice) )
            {
                tbkInvoice.Visibility = Visibility.Collapsed;
            }
            else
            {
                tbkInvoice.Visibility = Visibility.Visible;
                tbkInvoice.Text = "发票: " + invoice.xRemoveLineBreak();
                tbkInvoice.xCopyToClipboardOnRightClick(invoice);
            }
        }

        private void InitPromotion()
        {
            // GetPromotion is called only when AdvData exists; a null result hides the line.
            string promotionDetail = _trade.AdvData?.GetPromotion(_trade.BscData.Tid);
            if ( !string.IsNullOrEmpty(promotionDetail) && _trade.BscData.Orders.Count == 1 && _trade.BscData.Orders[0].Oid == _trade.BscData.Tid )
            {
                //只有一个订单，和订单信息完全重复，不再显示
                promotionDetail = "";
            }
            if ( string.IsNullOrEmpty(promotionDetail) )
            {
                tbkPromotion.Visibility = Visibility.Collapsed;
            }
            else
            {
                tbkPromotion.Visibility = Visibility.Visible;
                tbkPromotion.Text = promotionDetail.xRemoveLineBreak();
                tbkPromotion.xCopyToClipboardOnRightClick(promotionDetail);
            }

        }

        /// <summary>
        /// Same action as ChangePayment: both open trade page 1 for the desk.
        /// </summary>
        private void ChangePrice(object sender, RoutedEventArgs e)
        {
            _trade.BscData.OpenTradePage1(_desk);
        }

        /// <summary>
        /// Asks for confirmation first; the answer arrives in the two-flag overload below.
        /// </summary>
        private void ChangePost(object sender, RoutedEventArgs e)
        {
            MsgBox.ShowQuestion("确定要修改邮费吗？", "确认", "确定", this.ChangePost, null, null);
        }

        /// <summary>
        /// Goes ahead when the dialog reports not cancelled or confirmed, and then requests a
        /// postage of 0 for the trade.
        /// </summary>
        private void ChangePost(bool cancelled, bool confirmed)
        {
            if ( !cancelled || confirmed )
            {
                UpdatePostFee(0);
            }
        }

        /// <summary>
        /// Calls the postage update only while the trade awaits payment and the new fee differs
        /// from the current one by at least 0.01. For example, current 12 and requested 0 goes
        /// ahead, while current 0 and requested 0 is skipped with no message. On success the
        /// returned postage and payment strings are written back to the trade and shown; a false
        /// result shows an error.
        /// </summary>
        private void UpdatePostFee(double fee)
        {
            if ( _trade.BscData.StatusEnum == TradeStatus.WaitBuyerPay && Math.Abs(fee - _trade.BscData.PostFeeNum) >= 0.01 )
            {
                string postFee;
                string payment;
                if ( TradePostageUpdate.Exec(_desk.SellerMainNick, _trade.Tid, fee, out postFee, out payment) )
                {
                    _trade.BscData.PostFee = postFee;
                    _trade.BscData.Payment = payment;
                    runPayment.Text = payment.xRemoveUselessZeroAfterPoint();
                    runPostFee.Text = postFee.xRemoveUselessZeroAfterPoint();
                }
                else
                {
                    MsgBox.Error("修改邮费失败");
                }
            }
        }

        /// <summary>
        /// Routes the shared action link through the same status cases that set its text in
        /// InitStatus.
        /// </summary>
        private void CloseTrade_OrRemindBuyerPay(object sender, RoutedEventArgs e)
        {
            switch ( _trade.BscData.StatusEnum )
            {
                case TradeStatus.WaitBuyerPay:
                    // The link stays disabled until the dialog flow finishes. CallTip re-enables
                    // it through DispatcherEx.xInvoke, so it can be called from the close callback
                    // as well as from the dialog callback.
                    lkFunc.IsEnabled = false;

                    void CallTip()
                    {
                        ErenLib.Wpf.Extensions.DispatcherEx.xInvoke(() => lkFunc.IsEnabled = true);
                    }

                    RemindBuyerWait(CallTip);
                    break;
                case TradeStatus.WaitSellerSendGoods:
                    _trade.BscData.OpenTradePage3(_desk);
                    break;
                case TradeStatus.WaitBuyerConfirmGoods:
                    ProlongTrade();
                    break;
                default:
                    tbkFunc.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Asks for a day count. The validator accepts only 3, 5, 7 or 10 after trimming, returning
        /// null for accepted input and an error text otherwise.
        /// </summary>
        private void ProlongTrade()
        {
            const string T = "请输入天数";
            string rs = MsgBox.Confirm($"输入自动收货的天数", T, "10", null, t =>
            {
                t = t.Trim();
                string rt;
                if ( t == "3" || t == "5" || t == "7" || t == "10" )
                {
                    rt = null;
                }
                else
                {
                    rt = "格式不正确";
                }

                return rt;
            });

            // The text is parsed again, and a conversion exception is logged and resets days to
            // -1, which leads to the error message instead of an API call. With input "7", days
            // becomes 7 and the delay request is sent.
            if ( rs != null )
            {
                int days = -1;
                try
                {
                    days = Convert.ToInt32(rs);
                    Util.Assert(days == 3 || days == 5 || days == 7 || days == 10, "");
                }
                catch ( Exception ex )
                {
                    days = -1;
                    Log.Exception(ex);
                }

                if ( days > 0 )
                {
                    // The result callback reports success or failure in a message box; the card's
                    // trade data is left unchanged.
                    TradeReceivetimeDelay.ExecAsync(_desk.SellerMainNick, _trade.Tid, days, (yes) =>
                    {
                        if ( yes )
                        {
                            MsgBox.Info(string.Format("已成功延长{0}天", days));
                        }
                        else
                        {
                            MsgBox.Error("延迟收货失败");
                        }
                    });
                }
                else
                {
                    MsgBox.Error("天数必须是3,5,7,10的整数");
                }
            }
        }

        /// <summary>
        /// Cached like RightPanel; used when a closed trade must be removed from the parent list.
        /// </summary>
        private CtlTrades ParentCtlTrades
        {
            get
            {
                if ( _parentCtlTradesDontUse == null )
                {
                    _parentCtlTradesDontUse = this.xFindAncestor<CtlTrades>();
                }

                return _parentCtlTradesDontUse;
            }
        }

        /// <summary>
        /// Shows a confirmation, then calls TradeClose.Close for this trade. On success the status
        /// is set to a closed value and the parent list drops the card by trade id; on failure an
        /// error is shown. callTip runs on every path, confirmed or not, so the action link is
        /// always re-enabled.
        /// </summary>
        private void RemindBuyerWait(Action callTip)
        {
            MsgBox.ShowQuestion("会给买家发送催付消息", "确认", "确定", (cancelled, confirmed) =>
            {
                if ( !cancelled || confirmed )
                {
                    TradeClose.Close(_desk.SellerMainNick, _trade.Tid, (yy) =>
                    {
                        if ( yy )
                        {
                            _trade.BscData.Status = "TRADE_CLOSED_BY_SYS";
                            ParentCtlTrades.DelItemByTid(_trade.Tid);
                        }
                        else
                        {
                            MsgBox.Error("关闭订单失败");
                        }

                        callTip();
                    });
                }
                else
                {
                    callTip();
                }
            }, null, null);
        }

        /// <summary>
        /// A left click opens the memo editor for this single trade with its current memo, flag and
        /// id, parented to the right panel.
        /// </summary>
        private void imgMemoFlag_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ( e.ChangedButton == MouseButton.Left )
            {
                MemoEntity tradeMemo = new MemoEntity(_sellerMain, _trade.AdvData?.SellerMemo, _trade.BscData.SellerFlag, _trade.Tid);
                List<MemoEntity> ls = new List<MemoEntity>() { tradeMemo };
                WndTradeMemo.Edit(ls, this._desk.Seller, this._desk.BuyerMainNick, this.RightPanel);
            }
        }

        private void ChangePayment(object sender, RoutedEventArgs e)
        {
            _trade.BscData.OpenTradePage1(_desk);
        }

        private void OpenTradeDetail(object sender, RoutedEventArgs e)
        {
            _trade.BscData.OpenTradePage4(_desk);
        }

        private void ModifyAddr(object sender, RoutedEventArgs e)
        {
            _trade.BscData.OpenTradePage2(_desk);
        }

        /// <summary>
        /// The Tag holds the receiver detail set by InitPic; with no text the handler does nothing.
        /// </summary>
        private void ImgAddr_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Image img = sender as Image;
            string txt = img.Tag as string;

            if ( !string.IsNullOrEmpty(txt) )
            {
                if ( e.ChangedButton == MouseButton.Left )
                {
                    // The single-click action waits the system double-click time. If a double
                    // click arrives first, it sets _isDoubleClick and the delayed action skips the
                    // focus. The delayed action always clears the flag afterwards.
                    if ( e.ClickCount == 1 )
                    {
                        DelayCaller.CallAfterDelayInUIThread( () =>
                         {
                             if (!_isDoubleClick)
                             {
                                 _desk.Editor.Focus(txt, true, true);
                             }

                             _isDoubleClick = false;
                         }  , System.Windows.Forms.SystemInformation.DoubleClickTime);
                    }
                    else if (e.ClickCount == 2)
                    {
                        // The second click of a double click shows the address at the cursor at
                        // once and sets the flag, so the pending single-click action skips Focus.
                        _isDoubleClick = true;
                        e.Handled = true;
                        _desk.Editor.ShowAtCursor(txt);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a script call string containing the trade id and hands it to the editor's
        /// ShowAtCursor; any exception is logged and shown in an error box.
        /// </summary>
        private void Hyperlink_AskRate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string s = string.Format("order.rateAsk('{0}','请你对本次交易进行评价哟', true)", _trade.BscData.Tid);
                string s2 = string.Format("require('ask/base').execute({0});", s);
                _desk.Editor.ShowAtCursor(s2);
            }
            catch ( Exception ex )
            {
                Log.Exception(ex);
                MsgBox.Error(ex.Message);
            }
        }

    }
}
