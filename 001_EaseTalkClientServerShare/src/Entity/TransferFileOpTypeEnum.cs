namespace EaseTalkClientServerShare.Entity {
    /// <summary>
    ///     文件传输操作类型枚举。
    /// </summary>
    public enum TransferFileOpTypeEnum {
        /// <summary>
        /// Unknown is the default, so a transfer with no operation set is not taken as an upload.
        /// </summary>
        Unknown,
        /// <summary>
        ///     上传，如果已经存在就覆盖
        /// </summary>
        UploadAndCover,

        /// <summary>
        ///     上传，不管云上有没有
        /// </summary>
        UploadDontCover,

        /// <summary>
        ///     下载
        /// </summary>
        Download,

        /// <summary>
        ///     删除
        /// </summary>
        Delete,
        // the operations the client sends (Net/FileTransfer)
        UploadGenerallyOverWrite,
        ShortCutLock,
        AskToDeleteJustLeaveOne
    }
}
