/*
 * Base for wildcards that match on length alone: subclasses decide which lengths fit via
 * IsLengthMatch, while semantics stay empty.
 */
using System.Collections.Generic;

using ErenLib;

namespace EaseTalk.Robot.Rule.Parser
{
    abstract class LengthWildcardSymbol : WildcardSymbol
    {
        public abstract bool IsLengthMatch(int len);
        public LengthWildcardSymbol(string patternText, int ndx, Symbol prev) : base(patternText, ndx,prev) { }

        /// <summary>
        /// Always true, so a length wildcard never rules a pattern out by its semantics.
        /// </summary>
        public override bool ContainSemanticsInPool(IEnumerable<string> sRoot)
        {
            return true;
        }
        protected override string[] GetSemantics()
        {
            return new string[0];
        }
        public override bool IsNeedUsingPokeBack(string currWord)
        {
            return false;
        }
    }
}
