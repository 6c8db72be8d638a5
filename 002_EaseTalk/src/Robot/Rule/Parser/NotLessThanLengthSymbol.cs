namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// {*:n,}: text of at least n characters.
    /// </summary>
    class NotLessThanLengthSymbol : LengthWildcardSymbol
    {
        private readonly int _min;
        public NotLessThanLengthSymbol(string sub, int idx, Symbol prev, int min) : base(sub, idx, prev) { _min = min; }

        public override bool IsLengthMatch(int len)
        {
            return len >= _min;
        }
    }
}
