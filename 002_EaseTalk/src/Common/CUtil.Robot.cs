using System.Windows;
using System.Windows.Threading;
using ErenLib;

namespace EaseTalk.Common
{
    public static partial class CUtil
    {
        /// <summary>
        /// Opens the "呼叫我" tool of the seller's chat client (Qianniu host, not rebuilt): there is
        /// none here, so it is only logged.
        /// </summary>
        public static void Run_OpenRBCallMe()
        {
            Log.Info("呼叫我: the Qianniu tool is not available");
        }

        /// <summary>Redraws the open windows once the app is idle.</summary>
        public static void RefreshInLooseTime()
        {
            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new System.Action(() =>
            {
                foreach (Window wnd in Application.Current.Windows) wnd.InvalidateVisual();
            }));
        }
    }
}
