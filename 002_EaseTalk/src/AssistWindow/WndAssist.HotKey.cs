using System.Windows.Controls;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.Options.HotKey;
using ErenLib.Wpf.Extensions;

namespace EaseTalk.AssistWindow
{
    public partial class WndAssist
    {
        /// <summary>
        /// Runs a pressed hotkey's action in the assist window of the chat window in front (else the
        /// current assist window): the bottom panel's buttons, the memo box, clearing the input box,
        /// or showing a tab.
        /// </summary>
        public static void OnHotKeyPressed(HotKeyHelper.HotOp op)
        {
            var wnd = ChatDesk.GetActiveDesk()?.AssistWindow ?? GetCurrentInstance();
            if (wnd == null) return;
            var bottom = wnd.ctlBottomPanel;
            switch (op)
            {
                case HotKeyHelper.HotOp.ChaJian: bottom.ctlChaJian.btnMain.xPerformClick(); break;
                case HotKeyHelper.HotOp.ChaDan: bottom.ctlChaDan.btnMain.xPerformClick(); break;
                case HotKeyHelper.HotOp.HeDui: bottom.ctlHeDui.btnMain.xPerformClick(); break;
                case HotKeyHelper.HotOp.ChaLian: bottom.xbtnSearchGoods.btnMain.xPerformClick(); break;
                case HotKeyHelper.HotOp.Memo: bottom.ctlTradeAndBuyerMemo.tboxMemo.Focus(); break;
                case HotKeyHelper.HotOp.QinKong: wnd.Desk.Editor.SetText(""); break;
                case HotKeyHelper.HotOp.ZhiSi: SelectTabOf(wnd.ctlRightPanel.ctlGoods); break;
                case HotKeyHelper.HotOp.DinDang: SelectTabOf(wnd.ctlRightPanel.ctlTrades); break;
            }
        }

        private static void SelectTabOf(Control ctl)
        {
            if (ctl?.Parent is TabItem tab) tab.IsSelected = true;
        }
    }
}
