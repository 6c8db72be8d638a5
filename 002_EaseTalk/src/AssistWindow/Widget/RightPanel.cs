using System.Windows.Controls;
using EaseTalk.AssistWindow.Widget.Right.CouponNs;
using EaseTalk.AssistWindow.Widget.Right.Order;
using EaseTalk.AssistWindow.Widget.Robot;

namespace EaseTalk.AssistWindow.Widget
{
    /// <summary>
    /// The assist window's right panel: its tabs for the desk's buyer.
    /// </summary>
    public partial class RightPanel : UserControl
    {
        internal TabControl tabControl = new TabControl();

        internal CtlRobotQA ctlRobot;

        public RightPanel()
        {
            Content = tabControl;
        }

        /// <summary>Fills the tabs for the desk of the assist window.</summary>
        public void Init(WndAssist wnd)
        {
            ctlRobot = new CtlRobotQA(wnd.Desk, wnd);
            tabControl.Items.Add(new TabItem { Header = "机器人", Content = ctlRobot });
            tabControl.Items.Add(CreateGoodsTab(wnd));
            ctlTrades = new CtlTrades(wnd);
            tabControl.Items.Add(new TabItem { Header = "订单", Content = ctlTrades });
            tabControl.Items.Add(new TabItem { Header = "物流", Content = ctlLogis });
            tabControl.Items.Add(new TabItem { Header = "优惠券", Content = new CtlCouponPanel(wnd.Desk) });
            tabControl.SelectionChanged += WakeUpSelectedTab;
            shortcut.Init(wnd.Desk);
            tabControl.Items.Add(new TabItem { Header = "快捷短语", Content = shortcut });
        }

        /// <summary>Reloads what the panel shows from TOP after the seller's session key changed.</summary>
        public void RefreshAfterUpdateSsk()
        {
            ctlTrades?.ForceReload();
        }
    }
}
