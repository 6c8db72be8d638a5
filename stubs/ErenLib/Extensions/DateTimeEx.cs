// Stand-in for the maker's ErenLib (not to be had): DateTime extensions the project calls.
using System;

namespace ErenLib.Extensions
{
    public static partial class DateTimeEx
    {
        /// <summary>Short Chinese form with a two-digit year, e.g. "20年11月5日9时59分40秒".</summary>
        public static string xToString2(this DateTime t)
        {
            return t.ToString("yy年M月d日H时m分s秒");
        }
    }
}
