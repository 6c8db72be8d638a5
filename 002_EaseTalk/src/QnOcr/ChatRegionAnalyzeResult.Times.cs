namespace EaseTalk.QnOcr
{
    partial class ChatRegionAnalyzeResult
    {
        /// <summary>
        /// The image was analysed into row regions, so its speaker rows (name and time) can be found
        /// and the copied statements fixed by them.
        /// </summary>
        internal bool IsAnalyzedTimes()
        {
            return ImageType == ImageTypeEnum.Normal && RowRegions != null && RowRegions.Count > 0;
        }
    }
}
