using ErenLib.Extensions;

namespace EaseTalk.Common
{
    /// <summary>
    /// Small helpers of the client.
    /// </summary>
    public static partial class CUtil
    {
        /// <summary>
        /// Shows a long text (e.g. a test report) in Notepad.
        /// </summary>
        public static void ShowText(string text)
        {
            text.xShowStringWithNotePad();
        }
    }
}
