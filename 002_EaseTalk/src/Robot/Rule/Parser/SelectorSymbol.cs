/*
 * Symbols that stand for a choice among nested symbols, with two concrete kinds that add nothing
 * to the shared base. A selector's semantics are the union of its nested symbols' semantics, and
 * it matches a semantics pool when any of those appears in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ErenLib;
using ErenLib.Extensions;

namespace EaseTalk.Robot.Rule.Parser
{
    class SelectOneOrZeroSymbol : SelectorSymbol
    {
        public SelectOneOrZeroSymbol(string patternText, int ndx, Symbol prev, List<Symbol> symbols) : base(patternText, ndx, prev,symbols) { }
    }
    class SelectOneSymbol : SelectorSymbol
    {
        public SelectOneSymbol(string patternText, int ndx, Symbol prev,List<Symbol> symbols) : base(patternText, ndx, prev,symbols) { }
    }
    abstract class SelectorSymbol : Symbol
    {
        List<Symbol> _CompoudSymbols;

        public SelectorSymbol(string patternText, int ndx, Symbol prev,List<Symbol> symbols) : base(patternText, ndx, prev)
        {
            CompoudSymbols = symbols;
        }

        /// <summary>
        /// Stops at the first of this symbol's semantics found in sRoot; if none is found,
        /// including when there are none at all, the result is false.
        /// </summary>
        public override bool ContainSemanticsInPool(IEnumerable<string> sRoot)
        {
            foreach (var item in this.Semantics)
            {
                if (sRoot.Contains(item))
                    return true;
            }
            return false;
        }

        public List<Symbol> CompoudSymbols
        {
            get { return _CompoudSymbols; }
            private set { _CompoudSymbols = value; }
        }

        /// <summary>
        /// Gathering into a HashSet keeps each semantic once even when several nested symbols share
        /// it; the array's order follows the set, not the nested symbols.
        /// </summary>
        protected override string[] GetSemantics()
        {
            HashSet<string> ret = new HashSet<string>();

            foreach (var item in CompoudSymbols)
            {
                ret.xAddRange(item.Semantics);
            }

            return ret.ToArray();
        }
    }
}
