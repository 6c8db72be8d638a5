namespace EaseTalk.HistoryChatRecord.HistoryRecordViewer
{
    /// <summary>
    /// How the analysis tab searches the chat records: by keywords, by a robot rule, or by a rule's
    /// patterns, over all seller accounts, the public (shop) one or the private (own) one.
    /// </summary>
    internal enum KeySearchTypeEnum
    {
        Unknown,
        Keyword,
        RuleAllAccount,
        RulePubAccount,
        RulePrvAccount,
        PatternAllAccount,
        PatternPubAccount,
        PatternPrvAccount,
    }
}
