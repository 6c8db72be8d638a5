// Stand-in for the maker's ErenLib (not to be had): elapsed-time test in hours.
using System;

namespace ErenLib.Extensions
{
    public static partial class DateTimeEx
    {
        /// <summary>More than the hours have passed since t.</summary>
        public static bool xIsTimeElapseMoreThanHours(this DateTime t, double hours)
        {
            return (BatTime.Now - t).TotalHours > hours;
        }
    }
}
