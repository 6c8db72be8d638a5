namespace EaseTalk.Tellevan
{
    /// <summary>
    /// Names of the common report fields.
    /// </summary>
    public static class TellevanPublic
    {
        /// <summary>The report time in milliseconds since 1970, as TellevanBase fills it.</summary>
        public const string F_TAOXIAN_TIMESTAMP = "timestamp";
    }
}
