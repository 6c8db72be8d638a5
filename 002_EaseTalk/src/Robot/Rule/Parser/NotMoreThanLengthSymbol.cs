namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// {*:,n}: text of at most n characters, empty included.
    /// </summary>
    class NotMoreThanLengthSymbol : LengthWildcardSymbol
    {
        private readonly int _max;
        public NotMoreThanLengthSymbol(string sub, int idx, Symbol prev, int max) : base(sub, idx, prev) { _max = max; }

        public override bool IsLengthMatch(int len)
        {
            return len <= _max;
        }
    }
}
