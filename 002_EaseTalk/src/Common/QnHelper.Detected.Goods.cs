namespace EaseTalk.Common
{
    public static partial class QnHelper
    {
        public partial class DetectedAccounts
        {
            /// <summary>The chat client is running: a seller window of it was seen in the last five seconds.</summary>
            public bool IsRunning()
            {
                return GetLatest5SecDetectedNicksNotNull().Count > 0;
            }
        }
    }
}
