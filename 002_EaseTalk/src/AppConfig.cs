namespace EaseTalk
{
    /// <summary>
    /// Fixed texts of the program's answers.
    /// </summary>
    public static class AppConfig
    {
        /// <summary>
        /// The mark the store-series robot puts in its answers (the "掌柜回复" the smart answers take
        /// out before an answer is shown or sent).
        /// </summary>
        public const string StoreSeriesRobotPrixAnswer = "【掌柜回复】";
    }
}
