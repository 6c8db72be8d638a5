namespace EaseTalk.Help
{
    /// <summary>
    /// Names of the help pages, as keys of HelpManager.OpenHelp.
    /// </summary>
    public static class HelpHtmlNames
    {
        /// <summary>The page about the TOP session key.</summary>
        public const string settingKey_Key = "settingKey_Key";

        /// <summary>The page on how to get a session key.</summary>
        public const string settingKey_GetSsk = "settingKey_GetSsk";
    }
}
