using System.Text.RegularExpressions;

namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// A variable of the pattern language that stands for some text rather than for fixed words:
    /// {*} and the length forms {*:n}, {*:n,}, {*:,n}, {*:n,m}, the number and the address.
    /// </summary>
    public abstract class WildcardSymbol : Symbol
    {
        public WildcardSymbol(string patternText, int ndx, Symbol prev) : base(patternText, ndx, prev) { }

        /// <summary>
        /// The text the wildcard shows in a phrasing of a synonym, and the key that tells
        /// wildcards apart.
        /// </summary>
        public virtual string GetDisplayText()
        {
            return MatchText;
        }

        protected override string[] GetSemantics()
        {
            return new string[] { GetDisplayText() };
        }

        /// <summary>
        /// Whether the text holds something this wildcard stands for (used when a synonym's
        /// content has a wildcard).
        /// </summary>
        public virtual bool IsFoundIn(string text)
        {
            return text.Contains(GetDisplayText());
        }

        /// <summary>
        /// Whether a meaning is written as a wildcard: "*" or "*:n", "*:n,", "*:,n", "*:n,m",
        /// with or without the braces.
        /// </summary>
        public static bool IsWildcardMeaning(string meaning)
        {
            return meaning != null && Regex.IsMatch(meaning, @"^\{?\*(:(\d+|\d+,|,\d+|\d+,\d+|[^{}]+))?\}?$");
        }
    }
}
