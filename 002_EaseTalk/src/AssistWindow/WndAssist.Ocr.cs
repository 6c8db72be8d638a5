using System;
using System.Linq;
using System.Windows;
using EaseTalk.AssistWindow.Widget;

namespace EaseTalk.AssistWindow
{
    public partial class WndAssist
    {
        /// <summary>The alert shown over the robot tab (e.g. the OCR service is down); null when none is shown.</summary>
        public string RobotTabAlert
        {
            get => ctlRightPanel.ctlRobot?.Alert;
            private set => ctlRightPanel.ctlRobot.Alert = value;
        }

        internal BottomPanel ctlBottomPanel = new BottomPanel();

        /// <summary>The open assist window of the seller's desk; null when none is open.</summary>
        public static WndAssist GetBySeller(string seller)
        {
            return Assists.FirstOrDefault(w => w.Desk?.Seller == seller);
        }

        /// <summary>Shows the alert over the robot tab of every open assist window (on the UI thread; callers run on the OCR loop).</summary>
        public static void ShowAlertForAllRobotTabC(string msg)
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var wnd in Assists) wnd.RobotTabAlert = msg;
            }));
        }

        /// <summary>Hides the robot tab alert of every open assist window.</summary>
        public static void HideAlertForAllRobotTabC()
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var wnd in Assists) wnd.RobotTabAlert = null;
            }));
        }
    }
}
