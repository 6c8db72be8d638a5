/*
 * Bottom-bar widget that checks the seller's main nick with TopKeyManager.CheckKey, then fetches a
 * logistics trace for the current buyer on a background task and types it into the desk's editor.
 * Its menu opens the options window at the ChaJian page. When the trace cannot be used, a short
 * tip appears in the enclosing BottomPanel. Wnd is found by walking up the visual tree and cached,
 * and Desk is read through it on every access.
 */
using EaseTalk.Common;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.Options;
using EaseTalk.TopApi;
using EaseTalkClientServerShare;
using ErenLib.Wpf.Extensions;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace EaseTalk.AssistWindow.Widget.Bottom
{
    /// <summary>
    /// CtlChaJian.xaml 的交互逻辑
    /// </summary>
    public partial class CtlChaJian : UserControl
    {
        WndAssist _wndDontUse;
        public CtlChaJian()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Don't reference _wndDontUse directly.
        /// </summary>
        WndAssist Wnd
        {
            get
            {
                // The window is cached only once it is found. Until then, each read walks the
                // ancestors again and may return null.
                if (_wndDontUse == null)
                {
                    _wndDontUse = (WndAssist)this.xFindAncestor<WndAssist>();
                }
                return _wndDontUse;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            WndOption.MyShow(Desk.Seller, Wnd, OptionEnum.ChaJian);
        }

        private void btnArrow_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            btn.ContextMenu.IsOpen = true;
        }

        ChatDesk Desk
        {
            get
            {
                // Not cached, so this always follows whatever desk the window holds at the moment.
                return this.Wnd.Desk;
            }
        }

        async void btnMain_Click(object sender, RoutedEventArgs e)
        {
            var sellerMain = Desk.SellerMainNick;
            // CheckLogisticTrace is async void and is not awaited, so the click handler returns
            // before the lookup finishes.
            if (TopKeyManager.CheckKey(sellerMain, true))
                CheckLogisticTrace(sellerMain);
        }

        async void CheckLogisticTrace(string sellerMain)
        {
            var buyerMain = Desk.BuyerMainNick;
            // An empty buyer nick leaves nothing to look up, so a tip is shown instead.
            if (string.IsNullOrEmpty(buyerMain))
            {
                PopSimpleTip("该窗口的顾客不是淘宝客户");
                return;
            }

            // The nicks and the seller are captured before the await, so the background lookup
            // uses the values from click time.
            var seller = Desk.Seller;
            // LongRunning keeps the blocking lookup off the UI thread. The continuation then
            // resumes on the captured UI context, where the editor can be touched.
            var logisTrace = await Task.Factory.StartNew(() =>
                LogisHelper.GetLogisticsTrace(buyerMain, sellerMain, seller), TaskCreationOptions.LongRunning);

            // The chat may switch buyers while the lookup runs. If the window moved from buyer A
            // to buyer B, A's trace is discarded and the tip names A.
            if (Desk.BuyerMainNick == buyerMain)
                Desk.Editor.EnterText(logisTrace, Params.ChaJian.IsSendMode(seller));
            else
                PopSimpleTip(string.Format("“{0}”不是该窗口的当前顾客。",buyerMain));
        }

        /// <summary>
        /// 弹出轻提示
        /// </summary>
        void PopSimpleTip(string top)
        {
            // Does nothing when no BottomPanel ancestor is found.
            var botPanel = this.xFindAncestor<BottomPanel>();
            if (botPanel != null)
                botPanel.TheTipper.PopSimpleTip(top, 5);
        }
    }
}
