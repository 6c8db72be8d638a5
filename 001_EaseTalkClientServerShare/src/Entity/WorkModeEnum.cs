namespace EaseTalkClientServerShare.Entity {
    /// <summary>
    ///     工作模式
    ///     辅助永远在线
    ///     卸载永远不在线，清理掉所有客户端
    /// </summary>
    public enum WorkModeEnum {
        /// <summary>
        /// Unknown is first and is the default, so an unset mode is never taken as Assist.
        /// </summary>
        Unknown,
        Assist,
        NoUse,
        ChaJian
    }
}
