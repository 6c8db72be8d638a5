namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// {*:n,m}: text of n to m characters. The upper limit comes first.
    /// </summary>
    class RangeLengthSymbol : LengthWildcardSymbol
    {
        private readonly int _max;
        private readonly int _min;
        public RangeLengthSymbol(string sub, int idx, Symbol prev, int max, int min) : base(sub, idx, prev) { _max = max; _min = min; }

        public override bool IsLengthMatch(int len)
        {
            return len >= _min && len <= _max;
        }
    }
}
