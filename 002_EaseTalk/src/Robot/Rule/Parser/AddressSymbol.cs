namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// The address variable of a pattern. It matches a text node that carries its display text.
    /// </summary>
    public class AddressSymbol : WildcardSymbol
    {
        public AddressSymbol(string sub, int idx, Symbol prev) : base(sub, idx, prev) { }

        public override string GetDisplayText()
        {
            return "{*:" + DDLLBBJCCMKBOEGBFOEBDMFNKJICFHCINNH.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(118316) + "}";
        }
    }
}
