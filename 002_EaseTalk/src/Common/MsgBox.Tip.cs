using System;
using System.Windows;

namespace EaseTalk.Common
{
    public static partial class MsgBox
    {
        /// <summary>
        /// A box with an okText button and a cancelText button; callback gets whether okText was
        /// clicked, and whether the box was answered at all (always, as the box waits for the user).
        /// </summary>
        public static void Show(string msg, string title, string okText, Action<bool, bool> callback, Window owner, string cancelText)
        {
            bool ok = Show(msg, title, okText, cancelText);
            callback?.Invoke(ok, true);
        }

        /// <summary>A box with an OK button and a cancelText button; callback gets whether OK was clicked. The box is not tied to owner.</summary>
        public static void ShowOk(string msg, Action<bool> callback, string title, Window owner, string cancelText)
        {
            bool ok = Show(msg, title, null, cancelText);
            callback?.Invoke(ok);
        }

        /// <summary>A warning box; callback gets true once it is closed. The box is not tied to app.</summary>
        public static void ShowWarning(string msg, Action<bool> callback = null, Window app = null)
        {
            Show(msg, "警告", null, null);
            callback?.Invoke(true);
        }
    }
}
