using EaseTalk.AI.WordSplitterNs.WordNs;

namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// Literal text. Its semantic is the lower-cased text; a number word also carries the number
    /// semantic, so a number wildcard of a pattern matches it.
    /// </summary>
    public class PlainTextSymbol : Symbol
    {
        public PlainTextSymbol(string text, int startIndex, Symbol prev) : base(text, startIndex, prev)
        {
            Word = new TextWord(text);
        }

        public PlainTextSymbol(string text, int startIndex) : this(text, startIndex, null) { }

        public PlainTextSymbol(TextWord word, int startIndex) : base(word.Text, startIndex, null)
        {
            Word = word;
        }

        public TextWord Word { get; private set; }

        protected override string[] GetSemantics()
        {
            if (Word is NumberWord) return new string[] { MatchText.ToLower(), NumberSymbol.DisplayText };
            return new string[] { MatchText.ToLower() };
        }
    }
}
