// Stand-in for the maker's ErenLib (not to be had): clicking a button from code.
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace ErenLib.Wpf.Extensions
{
    public static partial class ButtonEx
    {
        /// <summary>Clicks the button as the user would (its Click handlers and command run).</summary>
        public static void xPerformClick(this Button btn)
        {
            var invoker = new ButtonAutomationPeer(btn).GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            invoker?.Invoke();
        }
    }
}
