// Stand-in for the maker's ErenLib (not to be had): DateTime text forms and the clock check the
// chat records use.
using System;

namespace ErenLib.Extensions
{
    public static partial class DateTimeEx
    {
        /// <summary>"yyyy-MM-dd HH:mm:ss".</summary>
        public static string xToString(this DateTime t)
        {
            return t.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>Today's date as "yyyy-MM-dd".</summary>
        public static string xTodayDayString => DateTime.Today.ToString("yyyy-MM-dd");

        /// <summary>True when t lies more than 5 seconds after the BatTime clock.</summary>
        public static bool IsTimeLargerThanBatOver5Second(this DateTime t)
        {
            return (t - BatTime.Now).TotalSeconds > 5;
        }
    }
}
