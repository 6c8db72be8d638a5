using System.Windows.Controls;
using EaseTalk.AssistWindow.Widget.Right.Logis;

namespace EaseTalk.AssistWindow.Widget
{
    public partial class RightPanel
    {
        /// <summary>The logistics tab ("物流"): carriers and fees for the buyer's address.</summary>
        internal CtlLogis ctlLogis = new CtlLogis();

        /// <summary>
        /// For tabControl.SelectionChanged: the tab shown wakes up (follows the buyer again), the
        /// others that can sleep go to sleep.
        /// </summary>
        internal void WakeUpSelectedTab(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != tabControl) return;
            foreach (var item in tabControl.Items)
            {
                if (item is TabItem tab && tab.Content is IWakable wakable)
                {
                    if (tab.IsSelected) wakable.WakeUp();
                    else wakable.Sleep();
                }
            }
        }
    }
}
