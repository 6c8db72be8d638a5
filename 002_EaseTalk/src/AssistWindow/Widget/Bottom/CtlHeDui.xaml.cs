/*
 * Builds an order-confirmation message for the buyer in the current chat and places it in the chat
 * editor. The button handler goes on only when TopApi.TopKeyManager.SskExists is true for the
 * seller's main nick. FullRightToBottom then captures the buyer and seller, runs GetHeDuiResult on
 * a long-running task and enters the text only if the chat still shows that buyer. GetHeDuiResult
 * picks trades by status priority and loads their detailed data. It joins a greeting, receiver
 * text and optional per-order extras, each chosen by Params.Hedui settings for the seller;
 * problems appear as tips on the bottom panel.
 */
using ErenLib;
using ErenLib.Extensions;
using EaseTalk.AssistWindow.Widget.Right.Order.Data;
using EaseTalk.Common;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading.Tasks;

using ErenLib.Wpf.Extensions;

namespace EaseTalk.AssistWindow.Widget.Bottom
{
    public partial class CtlHeDui : UserControl
    {
        #region field
        /// <summary>
        /// Cache for the ancestor window, filled on first use by the WndAssist property.
        /// </summary>
        private WndAssist _waDontUse; 
        #endregion

        #region property

        /// <summary>
        /// Searches ancestors for a WndAssist on first access and caches it; a null result is
        /// searched again on the next access.
        /// </summary>
        private WndAssist WndAssist { get { if (_waDontUse == null) _waDontUse = this.xFindAncestor<WndAssist>(); return _waDontUse; } }
        private BottomPanel BottomPanel { get { return WndAssist.ctlBottomPanel; } }
        private ChatDesk Desk { get { return WndAssist.Desk; } }
        #endregion

        #region ctor
        public CtlHeDui()
        {
            InitializeComponent();
        } 
        #endregion

        #region click
        private void press_configMi_heDui(object sender, RoutedEventArgs e)
        {
            WndOption.MyShow(this.WndAssist.Desk.Seller, this.WndAssist, OptionEnum.HeDui);
        }
        private void press_openHeduiSet(object sender, RoutedEventArgs e)
        {
            // Left-pressing the button opens its context menu, so sender must be a Button that has
            // a ContextMenu.
            var b = (Button)sender;
            b.ContextMenu.IsOpen = true;
        }
        private async void press_Hedui(object sender, RoutedEventArgs e)
        {
            var s=Desk.SellerMainNick;
            if(TopApi.TopKeyManager.SskExists(s))
            {
                FullRightToBottom(s);
            }
        
        }
        async void FullRightToBottom(string sellerMain)
        {
            var buyerMain = Desk.BuyerMainNick;
            if (string.IsNullOrEmpty(buyerMain))
            {
                ShowTipText("当前聊天无买家旺旺号");
                return;
            }
            var seller = Desk.Seller;

            // The trade lookups run off the UI thread; buyerMain and seller are read beforehand so
            // the task works on stable values.
            var s = await Task.Factory.StartNew(() =>
            {
                return GetHeDuiResult(buyerMain, sellerMain, seller);
            }, TaskCreationOptions.LongRunning);

           // The user may switch chats while the task runs, so text is entered only if the buyer
           // nick still matches the captured one; otherwise the tip names the captured nick.
           if(Desk.BuyerMainNick==buyerMain)
            {
                Desk.Editor.EnterText(s, Params.Hedui.IsSendMode(seller));
            }else
            {
                ShowTipText("当前聊天无旺旺号"+buyerMain+",悬浮窗未自动到底部");
            }

        }


        /// <summary>
        /// Looks up the BottomPanel ancestor at call time and shows nothing when none is found.
        /// </summary>
        void ShowTipText(string txt)
        {
            BottomPanel TheBottom = this.xFindAncestor<BottomPanel>();
            if (TheBottom != null)
            {
                TheBottom.TheTipper.ShowText(txt);
            }
            
        }


        /// <summary>
        /// Returns null when no trade qualifies or an exception is caught. Otherwise it returns the
        /// greeting, a newline and the receiver text, plus a newline and the extras when they are
        /// non-empty.
        /// </summary>
        string GetHeDuiResult(string buyerMain, string sellerMain, string seller)
        {
            string resultString = null;
            try
            {
                //买家更多订单列表
                BuyerBasicTradeData bbtd = BasicTradeDataManager.BuyerDataGet(sellerMain, buyerMain,1);
                // Throwing here sends the missing-data case into the catch block, so its message
                // reaches the user as a tip.
                if (bbtd == null) throw new Exception("没有订阅此店铺的核对数据");

                List<BasicTradeData> bas = GetTradesForHedui(bbtd);
                if (bas.xIsNullOrEmpty())
                {
                    BottomPanel.TheTipper.ShowText("近三个月无任何交易,或当前买家无核对订单");
                    return resultString;
                }

                // Detailed data is requested only for the trade ids chosen by GetTradesForHedui.
                List<AdvanceTradeData> ats = AdvanceTradeDataManager.GetAdvanceTradeDatas(sellerMain,seller, bas.Select(t => t.Tid).ToList());
                string re1 = GetReciever(ats, seller);
                string ss = GetExt(seller, bas, ats);
                resultString = Params.Hedui.GetInitWords(seller) + Environment.NewLine +( string.IsNullOrEmpty(ss) ? re1 : re1 + Environment.NewLine + ss);

            }
            catch (Exception ex)
            {
                Log.Exception(ex, "核对界面数据核对出错");
                BottomPanel.TheTipper.ShowText("核对订单出错:"+ex.Message);
            }
            return resultString;

        }

        /// <summary>
        /// Falls through statuses in order: unpaid, unshipped, then unreceived and finished trades,
        /// both trimmed to one day. The first non-empty list wins. If an exception is logged,
        /// whatever was assigned so far, possibly null, is returned.
        /// </summary>
        List<BasicTradeData> GetTradesForHedui(BuyerBasicTradeData bbtd)
        {
            List<BasicTradeData> bas = null;

            try
            {
                bas = bbtd.UnPayTrades;
                if (bas.xIsNullOrEmpty())
                {
                    bas = bbtd.UnSendTrades;
                }

                if (bas.xIsNullOrEmpty())
                {
                    bas = bbtd.UnReceiveTrades;
                    bas = GetLatsOneDay(bas);
                }

                if (bas.xIsNullOrEmpty())
                {
                    bas = bbtd.FinishedTrades;
                    bas = GetLatsOneDay(bas);
                }
            }catch(Exception ex) { Log.Exception(ex); }
            return bas;

        }
        List<BasicTradeData> GetLatsOneDay(List<BasicTradeData> bas)
        {
            // Null or empty input is returned unchanged, so Max is never called on an empty
            // sequence.
            if (bas.xIsNullOrEmpty()) return bas;
            // Keeps trades consigned less than 24 hours before the latest ConsignTime. If the
            // latest is 20:00, a trade at 21:00 the day before is 23 hours back and kept, while
            // 19:00 is 25 hours back and dropped.
            var tmax = bas.Max(t => t.ConsignTime);
            return
                bas.Where(a => (tmax - a.ConsignTime).TotalHours < 24).ToList();
        }
        string GetExt(string seller, List<BasicTradeData> tids, List<AdvanceTradeData> at)
        {
            string t = "";
            bool isA1 = Params.Hedui.IsAppendBuyerMessage(seller);
            bool isA2 = Params.Hedui.IsAppendBuyerInvoiceInfo(seller);
            bool isA3 = Params.Hedui.IsAppendSku(seller);
            // With all three options off, the loop is skipped and the result is empty.
            if (isA1 || isA2 || isA3)
            {
                foreach (var a in at)
                {
                    // First throws if a detailed trade has no basic trade with the same Tid.
                    var tb = tids.First(b => b.Tid == a.Tid);
                    // The header number is the 1-based position in the detailed list, so the
                    // second entry reads 第2个订单, with a marker added for unpaid trades.
                    var ss = string.Format("第{0}个订单{1}", at.IndexOf(a) + 1, tb.StatusEnum == TradeStatus.WaitBuyerPay ? "(未付款) " : "");
                    // With only one basic trade, the numbered header is dropped.
                    if (tids.Count == 1) ss = "";
                    string sa = "";
                    if (isA1)
                    {
                        if (!string.IsNullOrEmpty(a.BuyerMessage))
                        {
                            sa += Environment.NewLine + "【买家留言】" + a.BuyerMessage;
                        }
                    }
                    if (isA2)
                    {
                        if (!string.IsNullOrEmpty(a.InvoiceName))
                        {
                            sa += Environment.NewLine + "【发票信息】" + a.InvoiceName;
                        }
                    }
                    if (isA3)
                    {
                        string ssb = GetOrdersInfo(tb.Orders);

                        if (!string.IsNullOrEmpty(ssb))
                            sa += Environment.NewLine + ssb;
                    }
                    // A trade with no extra content adds nothing, not even its header. Each block
                    // ends with two newlines, and the final Trim removes the trailing ones.
                    if (sa != "")
                    {

                        t = t + ss + sa + Environment.NewLine + Environment.NewLine;
                    }
                }

            }
            return t.Trim();
        }
        /// <summary>
        /// Adds one line per order with a non-empty SkuPropName, formatted by the SKU setting for
        /// Desk.Seller. Every line ends with two spaces, Num and a newline. In the GoodsUrl case
        /// the quantity follows the URL.
        /// </summary>
        string GetOrdersInfo(List<TopOrder> orders)
        {
            string r = "";
            foreach (var c in orders)
            {
                if (!string.IsNullOrEmpty(c.SkuPropName))
                {
                    switch (Params.Hedui.GetSkuAdditType(Desk.Seller))
                    {
                        case Params.Hedui.SkuAppendInfoEnum.GoodsUrl:
                            r = r + c.SkuPropName + Environment.NewLine + "https://item.taobao.com/item.htm?id=" + c.NumIid;
                            break;
                        case Params.Hedui.SkuAppendInfoEnum.GoodsTitle:
                            // Full-width spaces and literal "&nbsp;" are stripped from the goods
                            // title.
                            var sab = c.Title.Replace("　", "");
                            sab = sab.Replace("&nbsp;", "");
                            r = r + sab + "  " + c.SkuPropName;
                            break;
                        default:
                            r += c.SkuPropName;
                            break;
                    }
                    r = r + "  " + c.Num + Environment.NewLine;
                }
            }
            return r;
        }
        /// <summary>
        /// Receiver strings go through a HashSet, so identical addresses count once. With one
        /// distinct address it is returned. With several, a numbered list always appears in a
        /// message box and is returned only when IsTipAddrDiff is set. With no trades the result is
        /// empty.
        /// </summary>
        string GetReciever(List<AdvanceTradeData> ats, string seller)
        {
            string rs = "";
            HashSet<string> set = new HashSet<string>();
            foreach (var a in ats)
            {
                var s = GetReciever(a.Reciever);
                set.Add(s);
            }

            if (set.Count == 1)
            {
                rs = set.First();
            }
            else if (set.Count > 1)
            {
                string s = $"买家存在{set.Count}个地址,请自行确认：";
                int i = 0;
                foreach (var item in set)
                {
                    s += $"{i + 1}.{item}{Environment.NewLine}";
                    i++;
                }

                EaseTalk.Common.MsgBox.ShowMsg(s, "地址异常", null, null);
                if (Params.Hedui.IsTipAddrDiff(seller)) rs = s;
            }
            return rs;
        }
        /// <summary>
        /// Concatenates state, city, district and address, then the name. Mobile is preferred;
        /// Phone is used only when Mobile is empty, and both appear under the same label.
        /// </summary>
        string GetReciever(TopReciever tr)
        {
            string r = "";
            r = $"{tr.State}{tr.City}{tr.District}{tr.Address}  收件人：{tr.Name}";
            if (!string.IsNullOrEmpty(tr.Mobile)) r = r + "  手机：" + tr.Mobile;
            if (string.IsNullOrEmpty(tr.Mobile) && !string.IsNullOrEmpty(tr.Phone)) r = r + "  手机：" + tr.Phone;
            return r;
        } 
        #endregion
    }
}
