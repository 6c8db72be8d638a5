// Stand-in for the maker's ErenLib (not to be had): whether some days have passed since a time.
using System;

namespace ErenLib.Extensions
{
    public static partial class DateTimeEx
    {
        /// <summary>True when more than the given days have passed since t.</summary>
        public static bool xIsTimeElapseMoreThanDays(this DateTime t, double days)
        {
            return (DateTime.Now - t).TotalDays > days;
        }
    }
}
