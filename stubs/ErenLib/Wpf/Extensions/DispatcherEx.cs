// Stand-in for the maker's ErenLib (not to be had): running work on the WPF UI thread.
using System;
using System.Windows;
using System.Windows.Threading;

namespace ErenLib.Wpf.Extensions
{
    public static class DispatcherEx
    {
        private static Dispatcher UiDispatcher => Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void xInvoke(Action a)
        {
            var d = UiDispatcher;
            if (d.CheckAccess()) a();
            else d.Invoke(a);
        }

        public static T xInvoke<T>(Func<T> f)
        {
            var d = UiDispatcher;
            return d.CheckAccess() ? f() : d.Invoke(f);
        }

        public static void xInovkeLowestPriority(Action a)
        {
            UiDispatcher.BeginInvoke(a, DispatcherPriority.ApplicationIdle);
        }

        /// <summary>Lets the UI thread handle what is queued before going on.</summary>
        public static void DoEvents()
        {
            if (Application.Current == null || !Application.Current.Dispatcher.CheckAccess()) return;
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }
    }
}
