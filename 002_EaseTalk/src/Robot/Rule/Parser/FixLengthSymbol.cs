namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// {*:n}: text of exactly n characters.
    /// </summary>
    class FixLengthSymbol : LengthWildcardSymbol
    {
        private readonly int _length;
        public FixLengthSymbol(string sub, int idx, Symbol prev, int length) : base(sub, idx, prev) { _length = length; }

        public override bool IsLengthMatch(int len)
        {
            return len == _length;
        }
    }
}
