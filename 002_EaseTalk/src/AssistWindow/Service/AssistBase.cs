namespace EaseTalk.AssistWindow.Service
{
    /// <summary>
    /// What the assist window's data exports share.
    /// </summary>
    public static class AssistBase
    {
        /// <summary>The subfolder, beside an exported CSV, that holds its images.</summary>
        public const string ImgBaseSubDir = "img";
    }
}
