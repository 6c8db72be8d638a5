// Stand-in for the maker's ErenLib (not to be had): a delayed caller that waits for quiet, as the
// logistics tab's weight box uses it (each keystroke puts the call off again).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ErenLib.Misc
{
    public partial class DelayCaller
    {
        private readonly Action _action;
        private readonly int _delayMs;
        private readonly bool _inUIThread;
        private int _callNo;

        public DelayCaller(Action action, int delayMs, bool inUIThread)
        {
            _action = action;
            _delayMs = delayMs;
            _inUIThread = inUIThread;
        }

        /// <summary>Runs the action once delayMs have passed without another call.</summary>
        public void CallAfterDelay()
        {
            int no = Interlocked.Increment(ref _callNo);
            Task.Delay(_delayMs).ContinueWith(t =>
            {
                if (no != _callNo) return;
                if (_inUIThread) Wpf.Extensions.DispatcherEx.xInvoke(_action);
                else _action();
            });
        }
    }
}
