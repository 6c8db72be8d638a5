namespace EaseTalk.Common
{
    /// <summary>The names the knowledge exporters call the message boxes by.</summary>
    public static partial class MsgBox
    {
        /// <summary>A tip that closes by itself after a few seconds.</summary>
        public static void ShowTip(string msg) => Show(msg, "提示", 3);
    }
}
