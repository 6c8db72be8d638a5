namespace EaseTalk.Common.Db
{
    /// <summary>
    /// Result of checking one DB account's sync state against the server (SynStateChecker).
    /// </summary>
    public enum SynCheckEnum
    {
        Unknown,
        Ok,
        CancelForClientRecordChanged,
        TimestampMismatch,
        UnDeleteCountMismath,
        ServerBanSynCheck
    }
}
