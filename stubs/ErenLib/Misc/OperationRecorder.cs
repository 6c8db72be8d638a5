// Stand-in for the maker's ErenLib (not to be had): a rate limit on repeated operations.
using System;
using System.Collections.Generic;

namespace ErenLib.Misc
{
    public static class OperationRecorder
    {
        private static readonly Dictionary<string, List<DateTime>> _times = new Dictionary<string, List<DateTime>>();

        /// <summary>
        /// True (and the operation is recorded) while fewer than maxCount operations under the key
        /// were done in the last hours.
        /// </summary>
        public static bool IsNeedOp(string key, double hours, int maxCount)
        {
            lock (_times)
            {
                if (!_times.TryGetValue(key, out var list)) _times[key] = list = new List<DateTime>();
                var now = DateTime.Now;
                list.RemoveAll(t => (now - t).TotalHours > hours);
                if (list.Count >= maxCount) return false;
                list.Add(now);
                return true;
            }
        }
    }
}
