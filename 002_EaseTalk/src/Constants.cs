namespace EaseTalk
{
    /// <summary>
    /// Names the program shows to the user.
    /// </summary>
    public static class Constants
    {
        /// <summary>The product name, as file names offered to the user begin.</summary>
        public const string AppName = "EaseTalk";
    }
}
