// Stand-in for the maker's ErenLib (not to be had): time elapsed since a local time.
using System;

namespace ErenLib.Extensions
{
    public static partial class DateTimeEx
    {
        public static TimeSpan xElapse(this DateTime t)
        {
            return DateTime.Now - t;
        }

        /// <summary>True when more than the given minutes have passed since t.</summary>
        public static bool xIsTimeElapseMoreThanMinute(this DateTime t, double minutes)
        {
            return t.xElapse().TotalMinutes > minutes;
        }

        /// <summary>True when more than the given seconds have passed since t.</summary>
        public static bool xIsTimeElapseMoreThanSecond(this DateTime t, double seconds)
        {
            return t.xElapse().TotalSeconds > seconds;
        }
    }
}
