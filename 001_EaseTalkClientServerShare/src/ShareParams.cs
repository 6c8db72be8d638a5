/*
 * Constants shared by client and server: minute timeouts, a large account count, per-transfer
 * record limits and a fixed password.
 */
namespace EaseTalkClientServerShare
{
    public class ShareParams
    {
        public const int ShortcutEditingTimeoutMinute = 5;
        public const int LoginReportMinute = 60;
        public const int UnLimitAccountCount = 1000000;
        public const int MaxUploadRecordCount = 1000;
        public const int MaxDownloadRecordCount = 1000;

        public static string Password
        {
            get { return "PLACEHOLDER_PASSWORD"; }
        }


    }
}
