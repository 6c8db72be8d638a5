// Stand-in for the maker's ErenLib (not to be had): a timer whose callback never runs twice at
// once (a tick that comes while the previous one still runs is skipped) and that stops ticking
// once the application is closing.
using System;
using System.Threading;

namespace ErenLib.Misc
{
    public class NoReEnterTimer : IDisposable
    {
        public static bool IsAppClosed;

        private readonly Action _action;
        private readonly Timer _timer;
        private int _running;

        public bool IsDisposed { get; private set; }

        public NoReEnterTimer(Action action, int intervalMs, int dueTimeMs)
        {
            _action = action;
            _timer = new Timer(Tick, null, dueTimeMs, intervalMs);
        }

        private void Tick(object state)
        {
            if (IsAppClosed || IsDisposed) return;
            if (Interlocked.CompareExchange(ref _running, 1, 0) != 0) return;
            try
            {
                _action();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            finally
            {
                _running = 0;
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
            _timer.Dispose();
        }
    }
}
