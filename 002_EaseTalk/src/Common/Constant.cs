namespace EaseTalk.Common
{
    /// <summary>
    /// Names of the program's local files (under the data folder).
    /// </summary>
    public static partial class Constant
    {
        /// <summary>The local chat record store (seller → buyer → dialog).</summary>
        public const string ChatRecordFile = "ChatRecord.dat";
    }
}
