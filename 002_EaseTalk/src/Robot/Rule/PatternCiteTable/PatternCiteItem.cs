/*
 * Holds a pattern set and serves ln(count + 1) from a cache, recomputing only when the set's size
 * differs from the size last used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EaseTalk.Robot.Rule.PatternCiteTable
{
    /// <summary>
    /// 带缓存的计算。
    /// </summary>
    class PatternCiteItem
    {
        public HashSet<string> Patterns = new HashSet<string>();

        /// <summary>
        /// Both fields start at 0, which already matches an empty set, because ln(0 + 1) = 0.
        /// </summary>
        int _cachedCount = 0;
        double _logCount = 0;

        public double LogCount
        {
            get
            {
                if (this._cachedCount != this.Patterns.Count)
                {
                    // For example, 3 patterns give ln(4) ≈ 1.386, and the +1 keeps an empty set at
                    // 0 instead of negative infinity.
                    this._logCount = Math.Log(this.Patterns.Count + 1);
                    this._cachedCount = this.Patterns.Count;
                }

                return this._logCount;
            }
        }
    }
}
