namespace EaseTalk.Common
{
    /// <summary>
    /// The paid features QnHelper.Auth.HasAuth is asked about.
    /// </summary>
    public static class EtAuthCfgMananger
    {
        /// <summary>Importing the old version's rules and the sample rules.</summary>
        public const string PvLegacyImport = "PvLegacyImport";
    }
}
