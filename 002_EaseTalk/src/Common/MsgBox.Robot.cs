using System;

namespace EaseTalk.Common
{
    public static partial class MsgBox
    {
        /// <summary>
        /// Shows the message; when onOk is given, the user can confirm it and onOk runs (e.g.
        /// opening a page that helps with the problem). The third argument is not used.
        /// </summary>
        public static void Show(string msg, string title, object unused, Action onOk)
        {
            if (onOk == null)
            {
                Show(msg, title);
            }
            else if (Show(msg, title, null, "取消"))
            {
                onOk();
            }
        }

        public static void ShowError(string msg, string title = null, System.Windows.Window owner = null)
        {
            Show(msg, title ?? "错误");
        }

        public static void ShowInfo(string msg) => Info(msg);

        /// <summary>An error message over the window that holds owner.</summary>
        public static void Error(string msg, System.Windows.DependencyObject owner)
        {
            Show(msg, "错误");
        }
    }
}
