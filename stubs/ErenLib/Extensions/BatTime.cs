// Stand-in for the maker's ErenLib (not to be had): its network-corrected clock. Here it reads
// the machine's own clock, which is therefore always ready.
using System;

namespace ErenLib.Extensions
{
    public static class BatTime
    {
        public static DateTime Now => DateTime.Now;

        public static long NowUtcTicks => DateTime.UtcNow.Ticks;

        public static bool IsOk => true;

        /// <summary>Time elapsed since a UTC tick.</summary>
        public static TimeSpan Diff(long utcTicks)
        {
            return new TimeSpan(NowUtcTicks - utcTicks);
        }

        /// <summary>Time elapsed since a local time.</summary>
        public static TimeSpan Diff(this DateTime t)
        {
            return Now - t;
        }

        public static void WaitForInit(int ms)
        {
        }

        /// <summary>How long ago t was, in words: 秒, 分钟, 小时 or 天.</summary>
        public static string xGetBatTimeElapseDesc(this DateTime t)
        {
            var d = Diff(t);
            if (d.TotalMinutes < 1) return (int)d.TotalSeconds + "秒";
            if (d.TotalHours < 1) return (int)d.TotalMinutes + "分钟";
            if (d.TotalDays < 1) return (int)d.TotalHours + "小时";
            return (int)d.TotalDays + "天";
        }
    }
}
