namespace EaseTalk
{
    /// <summary>
    /// What the program is built as.
    /// </summary>
    public static class AX
    {
        /// <summary>The product this build is, as named in the files it writes.</summary>
        public const string ROLE_TARGET_EVN = "EaseTalk";
    }
}
