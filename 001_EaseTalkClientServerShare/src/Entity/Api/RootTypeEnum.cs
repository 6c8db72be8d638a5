namespace EaseTalkClientServerShare.Entity.Api {
    //所有的Root类型，一个GUID代表一个公共库。
    public enum RootTypeEnum {
        /// <summary>
        /// Unknown is first so that a root not yet assigned reads as not known.
        /// </summary>
        UnKnown,
        RobotRulePubV2Root, ///机器人的公共库的根节点 V2
        RobotRulePubRoot, ///机器人的公共库的根节点
        ShortCutPubRoot, ///快捷短语的公共库的根节点
        SynonymPubRoot ///同义词的公共库的根节点
        , RuleCatalog, Shortcut, Synonym, RuleCatalogV2 // the catalog types the client asks a root for (DownRootApi)
    }
}
