namespace EaseTalk.TopApi
{
    /// <summary>
    /// The state of a session key: not yet tested, tested and working, refused by the gateway
    /// (expired or revoked), or the test itself failed (network or other error).
    /// </summary>
    public enum SskStatusEnum
    {
        Unknown,
        Ok,
        Invalid,
        Error
    }
}
