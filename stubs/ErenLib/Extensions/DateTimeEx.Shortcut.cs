// Stand-in for the maker's ErenLib (not to be had): DateTime texts of file and folder names.
using System;
using System.Globalization;

namespace ErenLib.Extensions
{
    public static partial class DateTimeEx
    {
        /// <summary>The date alone, e.g. "2020-03-27".</summary>
        public static string xToDateString(this DateTime t)
        {
            return t.ToString("yyyy-MM-dd");
        }

        /// <summary>Reads back a time that xToString2 wrote ("20年11月5日9时59分40秒"); null when it is not one.</summary>
        public static DateTime? ParseDateTimeForToString2(string s)
        {
            DateTime t;
            if (DateTime.TryParseExact(s, "yy年M月d日H时m分s秒", CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
            {
                return t;
            }
            return null;
        }
    }
}
