namespace EaseTalk.Common
{
    public static class Consts
    {
        /// <summary>Extension of the zipped parts the file transfer sends.</summary>
        public const string BatZipExtension = ".batzip";

        /// <summary>Log tag of background work.</summary>
        public const string TaskTagWork = "TaskWork";
    }
}
