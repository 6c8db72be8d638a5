// Stand-in for the maker's ErenLib (not to be had): calling back later on the UI thread.
using System;
using System.Windows;
using System.Windows.Threading;

namespace ErenLib.Misc
{
    public partial class DelayCaller
    {
        /// <summary>Runs action on the UI thread once, ms milliseconds from now.</summary>
        public static void CallAfterDelayInUIThread(Action action, int ms)
        {
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(ms), DispatcherPriority.Normal, (s, e) =>
            {
                ((DispatcherTimer)s).Stop();
                action();
            }, dispatcher);
            timer.Start();
        }
    }
}
