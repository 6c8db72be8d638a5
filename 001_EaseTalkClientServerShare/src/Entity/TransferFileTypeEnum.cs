namespace EaseTalkClientServerShare.Entity {
    /// <summary>
    ///     文件传输类型枚举，每个枚举值对应一个类型的云上目录。
    /// </summary>
    public enum TransferFileTypeEnum {
        /// <summary>
        /// Each value maps to its own cloud folder, so renaming one moves files.
        /// </summary>
        Unknown,
        GoodsKnowledgeImage,
        ShortcutImage,
        RuleAnswerImage,
        ShortcutLock,
        // the folders the client names (Net/FileTransfer, image helpers)
        ImageFile70,
        LockOrWatchPart,
        Knowledge,
        SendingImageForBrunchNotGoodsRule
    }
}
