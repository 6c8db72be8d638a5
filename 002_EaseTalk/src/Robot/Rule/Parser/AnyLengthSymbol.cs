namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// {*}: any text, empty included.
    /// </summary>
    class AnyLengthSymbol : LengthWildcardSymbol
    {
        public AnyLengthSymbol(string sub, int idx, Symbol prev) : base(sub, idx, prev) { }

        public override bool IsLengthMatch(int len)
        {
            return true;
        }
    }
}
