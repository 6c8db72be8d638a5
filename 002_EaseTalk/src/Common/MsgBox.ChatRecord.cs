using System.Windows;

namespace EaseTalk.Common
{
    /// <summary>
    /// The message boxes the chat records call.
    /// </summary>
    public static partial class MsgBox
    {
        /// <summary>An error message; vcs is the box's title.</summary>
        public static void Error(string msg, string vcs = null)
        {
            Show(msg, vcs ?? "错误");
        }

        /// <summary>True when the user answers 是.</summary>
        public static bool ShowYesNo(string msg)
        {
            return Show(msg, "", "是", "否");
        }

        /// <summary>A message with a title, over owner's screen (the box is always topmost).</summary>
        public static void genView(string msg, string title, Window owner)
        {
            Show(msg, title);
        }
    }
}
