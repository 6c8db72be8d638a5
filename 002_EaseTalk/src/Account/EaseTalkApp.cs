namespace EaseTalk.Account
{
    /// <summary>
    /// This application as a whole.
    /// </summary>
    public static class EaseTalkApp
    {
        /// <summary>What this build is.</summary>
        public static class BuildInfo
        {
            /// <summary>The name this build goes by in the names of the files it writes.</summary>
            public const string XtAccount = "EaseTalk";
        }
    }
}
