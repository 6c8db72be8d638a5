// Stand-in while QnChatOcrManager.cs (the OCR reader of the chat windows, QnOcr area) stays out
// of the build: AppStartInitiator calls Start. Delete this file when QnChatOcrManager.cs comes in.
using ErenLib;

namespace EaseTalk.QnOcr
{
    internal static partial class QnChatOcrManager
    {
        /// <summary>The OCR scan of the chat windows is not in the build; the start is only logged.</summary>
        public static void Start()
        {
            Log.Info("Ocr聊天记录扫描启动");
        }
    }
}
