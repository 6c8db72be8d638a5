// Stand-in for the maker's ErenLib (not to be had): time elapsed since a local time, in ms.
using System;

namespace ErenLib.Extensions
{
    public static partial class DateTimeEx
    {
        /// <summary>True when more than the given milliseconds have passed since t.</summary>
        public static bool xIsTimeElapseMoreThanMs(this DateTime t, double ms)
        {
            return t.xElapse().TotalMilliseconds > ms;
        }
    }
}
