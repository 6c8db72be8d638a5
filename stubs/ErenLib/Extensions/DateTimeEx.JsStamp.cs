// Stand-in for the maker's ErenLib (not to be had): times given as JavaScript stamps.
using System;

namespace ErenLib.Extensions
{
    public static partial class DateTimeEx
    {
        /// <summary>
        /// A JavaScript stamp (milliseconds since 1970-01-01 UTC) as local time; a text that is not
        /// a stamp is read as a date text.
        /// </summary>
        public static DateTime fromJsStamp(string stamp)
        {
            long ms;
            if (long.TryParse(stamp, out ms))
            {
                return DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime;
            }
            return Convert.ToDateTime(stamp);
        }
    }
}
