// Stand-in for the maker's ErenLib (not to be had): running work on the WPF UI thread.
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace ErenLib.Wpf.Extensions
{
    public static class DispatcherEx
    {
        private static Dispatcher UiDispatcher => AppDispatcher() ?? Dispatcher.CurrentDispatcher;

        /// <summary>The WPF application's dispatcher; null where no WPF application runs, or WPF itself is missing (Mono).</summary>
        private static Dispatcher AppDispatcher()
        {
            try
            {
                return CurrentAppDispatcher();
            }
            catch (Exception)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher CurrentAppDispatcher() => Application.Current?.Dispatcher;

        /// <summary>Runs the action on the UI thread and waits for it (at once, on the calling thread, where no WPF application runs).</summary>
        public static void xInvoke(Action a)
        {
            var d = AppDispatcher();
            if (d == null || d.CheckAccess()) a();
            else InvokeOn(d, a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InvokeOn(Dispatcher d, Action a) => d.Invoke(a);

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
