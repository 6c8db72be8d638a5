/*
 * Defines AnswerOfFinder, an immutable pair of an answer string and a flag saying whether the
 * exact rule finder produced it, next to a static cache keyed by a list of question statements and
 * a seller name.
 */
using ErenLib;
using ErenLib.Collection;
using ErenLib.Extensions;
using System;
using System.Collections.Generic;

namespace EaseTalk.Robot.Rule.Finder
{
    internal class RobotRuleExactFinderV2
    {
    }
    public class AnswerFinder
    {
        #region Cache

        private class CacheKey : IEquatable<CacheKey>
        {
            private List<EaseTalk.HistoryChatRecord.Statement> _statements; private string _seller; private int _hashCode;
            /// <summary>
            /// The hash adds the list object's own hash to the seller's hash, while Equals compares
            /// the seller and the list contents through xEquals; a null list or seller throws here.
            /// </summary>
            public CacheKey(List<EaseTalk.HistoryChatRecord.Statement> statements, string seller) { _statements = statements; _seller = seller; _hashCode = _statements.GetHashCode() + _seller.GetHashCode(); }
            public override int GetHashCode() { return _hashCode; }
            public bool Equals(CacheKey other) { return _seller == other._seller && _statements.xEquals(other._statements); }
        }
        private static ErenLib.Collection.Cache<CacheKey, List<AnswerOfFinder>> _cache = new ErenLib.Collection.Cache<CacheKey, List<AnswerOfFinder>>(2);
        #endregion
    }
    public class AnswerOfFinder
    {
        public readonly string Answer;
        public readonly bool IsFromRobotRuleExactFinder;
        public AnswerOfFinder(string answer, bool isFromRobotRuleExactFinder)
        {
            Answer = answer;
            IsFromRobotRuleExactFinder = isFromRobotRuleExactFinder;
        }
    }
}
