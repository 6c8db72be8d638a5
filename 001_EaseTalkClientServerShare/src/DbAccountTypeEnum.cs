namespace EaseTalkClientServerShare {
    /// <summary>
    ///     数据库账户的类型，在数据库访问中，通常涉及到当时你是千牛子账户，要访问主账户的现象。
    /// </summary>
    public enum DbAccountTypeEnum {
        /// <summary>
        /// The separators follow the member comments, so the comment text stays outside the names.
        /// </summary>
        Unknown ///未知
        ,
        QnSubAccount ///千牛子账户
        ,
        QnMainAccount ///千牛主账户
        ,
        PubDbAccount ///公共库账户
        ,
        PrvDbAccount ///私有库账户
    }
}
