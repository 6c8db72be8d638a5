namespace EaseTalkClientServerShare {
    /// <summary>
    ///     Hybrid的Key，因为只有60个字符长度，所以都将简写
    /// </summary>
    public enum HybridKey {
        /// <summary>
        /// Keys are limited to 60 characters, and the marked names appear in stored fields and
        /// search text, so renaming one breaks lookups.
        /// </summary>
        Unknown,
        PubDbAccount, ///公共库账户 - 用作字段，常量，搜索字符串，不能随意改动
        PrvDbAccount, ///私有库账户 - 用作字段，常量，搜索字符串，不能随意改动
        WorkMode, ///工作模式 - 用作字段，常量，搜索字符串，不能随意改动
        SuperSubAccount, //补充子账户，用于通知并激活失活的子账户
        RootId //根节点的ID
    }
}
