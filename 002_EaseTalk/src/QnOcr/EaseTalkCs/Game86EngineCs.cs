namespace EaseTalk.QnOcr.EaseTalkCs
{
    /// <summary>
    /// Names of the data files of the emoji engine. The emoji library is downloaded as
    /// "EmojiLib2.zip" (that is, this name plus ".zip") and unzipped into the data folder.
    /// </summary>
    internal static class Game86EngineCs
    {
        /// <summary>The emoji library file (a list of EmojiItem) under the data folder.</summary>
        public const string EmojiLib2_Zip_filename = "EmojiLib2";
    }
}
