namespace EaseTalkClientServerShare.Entity {
    /// <summary>
    ///     工作模式上传的动作
    /// </summary>
    public enum WorkModeUploadActionEnum {
        /// <summary>
        /// Unknown is the default; the other two values say whether permission is asked for or the
        /// mode is only reported.
        /// </summary>
        Unknown,
        AskForPermit,
        ReportOnly,
        // the actions WorkModeUploadEntity.cs declared beside it, and the one WorkModeApi sends
        UnDefined = Unknown,
        Modify,
        AskEaseTalk,
        AskShopConfig,
        Watch
    }
}
