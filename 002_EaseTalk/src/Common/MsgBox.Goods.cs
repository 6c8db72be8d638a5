namespace EaseTalk.Common
{
    public static partial class MsgBox
    {
        /// <summary>Prompts the message to the user.</summary>
        public static void pm(string text) => Show(text);
    }
}
