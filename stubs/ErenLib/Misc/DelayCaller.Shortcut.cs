// Stand-in for the maker's ErenLib (not to be had): calling back later, on the UI thread or not.
using System;
using System.Threading.Tasks;

namespace ErenLib.Misc
{
    public partial class DelayCaller
    {
        /// <summary>Runs action once, ms milliseconds from now: on the UI thread, else on a pool thread.</summary>
        public static void CallAfterDelay(Action action, int ms, bool inUIThread)
        {
            if (inUIThread)
            {
                CallAfterDelayInUIThread(action, ms);
            }
            else
            {
                Task.Delay(ms).ContinueWith(t => action());
            }
        }
    }
}
