// Stand-in for the maker's ErenLib (not to be had): logging how long a job took.
using System;

namespace ErenLib
{
    public static partial class Util
    {
        public static void WriteTimeElapsed(DateTime start, string title)
        {
            Log.Info(title + ": " + (long)(DateTime.Now - start).TotalMilliseconds + " ms");
        }
    }
}
