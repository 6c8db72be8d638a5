namespace EaseTalk
{
    /// <summary>
    /// Chinese words the files the program writes are marked with.
    /// </summary>
    public static class CN
    {
        /// <summary>Marks a category row of a phrase file (Zskf files, which ZskfShortcutImporter reads, use the same word).</summary>
        public const string 短语类别 = "类别";
    }
}
