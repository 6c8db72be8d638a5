using System.Text.RegularExpressions;

namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// A number: in a pattern the number variable, in a text a number found by the word splitter.
    /// Both show the same display text, so a synonym written with the number variable matches the
    /// text with its number replaced.
    /// </summary>
    public class NumberSymbol : WildcardSymbol
    {
        public static string DisplayText => "{*:" + DDLLBBJCCMKBOEGBFOEBDMFNKJICFHCINNH.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(118324) + "}";

        public NumberSymbol(string text, int startIndex) : base(text, startIndex, null) { }

        public NumberSymbol(string sub, int idx, Symbol prev) : base(sub, idx, prev) { }

        public override string GetDisplayText()
        {
            return DisplayText;
        }

        public override bool IsFoundIn(string text)
        {
            return Regex.IsMatch(text, @"\d");
        }
    }
}
