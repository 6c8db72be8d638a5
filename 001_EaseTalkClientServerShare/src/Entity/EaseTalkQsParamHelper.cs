namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// Query-string names of the file transfer handler (tf/uploadfile2.ashx), shared by the
    /// client and the server.
    /// </summary>
    public static class EaseTalkQsParamHelper
    {
        /// <summary>
        /// Holds the TransferFileParamsEntity, serialized with its type name and base64-encoded.
        /// </summary>
        public const string QS_THE_PARAM = "p";
    }
}
