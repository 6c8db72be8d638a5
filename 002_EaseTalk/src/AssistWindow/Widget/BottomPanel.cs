using System.Windows.Controls;

namespace EaseTalk.AssistWindow.Widget
{
    /// <summary>
    /// The assist window's bottom panel: the tip line, the buttons for the buyer's orders (查单),
    /// logistics (查件), address check (核对) and goods search, the answer list, and the memo box.
    /// </summary>
    public partial class BottomPanel : UserControl
    {
        public BottomPanel()
        {
            var buttons = new WrapPanel();
            buttons.Children.Add(ctlChaDan);
            buttons.Children.Add(ctlChaJian);
            buttons.Children.Add(ctlHeDui);
            buttons.Children.Add(xbtnSearchGoods);
            var panel = new DockPanel();
            DockPanel.SetDock(tbkTip, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Top);
            DockPanel.SetDock(ctlTradeAndBuyerMemo, Dock.Bottom);
            panel.Children.Add(tbkTip);
            panel.Children.Add(buttons);
            panel.Children.Add(ctlTradeAndBuyerMemo);
            panel.Children.Add(ctlAnswer);
            Content = panel;
        }

        /// <summary>After the key wizard closed with a valid key: the seller's tip, once, a little later.</summary>
        public static void BeantyTip_DelayShowOnceByNick(string nick)
        {
        }

        /// <summary>After the key wizard closed without a valid key.</summary>
        public static void BeantyTip_DelayShowOnceByNick_OnClose(string nick)
        {
        }
    }
}
