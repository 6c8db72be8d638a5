namespace EaseTalkClientServerShare.Entity.Syn {
    /// <summary>
    ///     同步检查的时机。
    /// </summary>
    public enum CheckOccasionEnum {
        /// <summary>
        /// Unknown is the default; the three others name when a sync check starts.
        /// </summary>
        Unknown,
        AppStart,
        Period,
        Manual //手动
        , Init, DoInterval, DbAccountChanged // the occasions SynStateChecker sends
    }
}
