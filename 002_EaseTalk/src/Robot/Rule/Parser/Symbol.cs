using System.Collections.Generic;
using System.Linq;

namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// One parsed piece of a pattern or of a text: the text it covers, where it starts, and the
    /// semantics it stands for. The parser links each symbol to the one before it (PreSymbol), so
    /// the last symbol of a parse holds the whole chain.
    /// </summary>
    public abstract class Symbol
    {
        private string[] _semantics;

        public Symbol(string matchText, int startIndex, Symbol prev)
        {
            MatchText = matchText;
            StartIndex = startIndex;
            PreSymbol = prev;
        }

        public string MatchText { get; private set; }

        public int StartIndex { get; private set; }

        public int Length => MatchText.Length;

        /// <summary>
        /// Exclusive end: the index where the next symbol starts.
        /// </summary>
        public int NextIndex => StartIndex + Length;

        public Symbol PreSymbol { get; private set; }

        /// <summary>
        /// The chain from the first symbol of the parse up to this one.
        /// </summary>
        public IEnumerable<Symbol> List
        {
            get
            {
                var chain = new List<Symbol>();
                for (var s = this; s != null; s = s.PreSymbol) chain.Add(s);
                chain.Reverse();
                return chain;
            }
        }

        public string[] Semantics
        {
            get
            {
                if (_semantics == null) _semantics = GetSemantics();
                return _semantics;
            }
        }

        protected abstract string[] GetSemantics();

        /// <summary>
        /// Length wildcards are the only symbols that are not solid: they match by length alone.
        /// </summary>
        public bool IsSolid => !(this is LengthWildcardSymbol);

        public virtual bool ContainSemanticsInPool(IEnumerable<string> sRoot)
        {
            foreach (var item in Semantics)
            {
                if (sRoot.Contains(item)) return true;
            }
            return false;
        }

        public bool IsMatch(string[] semantics)
        {
            return ContainSemanticsInPool(semantics);
        }

        public virtual bool IsNeedUsingPokeBack(string currWord)
        {
            return false;
        }

        /// <summary>
        /// Shifts the symbol, so positions of a parsed part refer to the text it was cut from.
        /// </summary>
        public void AddIndex(int offset)
        {
            StartIndex += offset;
        }

        public override string ToString()
        {
            return GetType().Name + "[" + StartIndex + "," + NextIndex + ")" + MatchText;
        }
    }
}
