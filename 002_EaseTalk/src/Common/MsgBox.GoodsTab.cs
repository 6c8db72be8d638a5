using System;
using System.Windows;
using EaseTalk.Common.Windows;
using ErenLib.Wpf.Extensions;

namespace EaseTalk.Common
{
    /// <summary>The boxes the goods tab (goods, knowledge, its import and editor) calls.</summary>
    public static partial class MsgBox
    {
        /// <summary>A warning box with a title, shown on the UI thread (the knowledge import reports from its worker); callback gets true once it is closed. The box is not tied to owner.</summary>
        public static void Warning(string msg, string title, Window owner, Action<bool> callback)
        {
            DispatcherEx.xInvoke(() => Show(msg, title, null, null));
            callback?.Invoke(true);
        }

        /// <summary>A yes/no question, asked on the UI thread; callback gets whether the user said yes.</summary>
        public static void Ask(string msg, Action<bool> callback)
        {
            bool yes = DispatcherEx.xInvoke(() => Show(msg, "询问", "是", "否"));
            callback?.Invoke(yes);
        }

        public static void Err(string msg) => Error(msg);

        public static void ShowFail(string msg, DependencyObject owner) => Error(msg, owner);

        /// <summary>A warning box (title null: "警告"); onClosed runs after it is closed. Owner is not used.</summary>
        public static void ShowWarn(string msg, string title, DependencyObject owner, Action onClosed = null)
        {
            Show(msg, title ?? "警告");
            onClosed?.Invoke();
        }

        /// <summary>
        /// A question with okText and cancelText (null: "取消") buttons. callback gets (cancelled,
        /// confirmed): (false, true) when okText was clicked, (true, false) otherwise.
        /// </summary>
        public static void ShowQuestion(string msg, string title, string okText, Action<bool, bool> callback, Window owner, string cancelText)
        {
            bool ok = Show(msg, title, okText, cancelText ?? "取消");
            callback?.Invoke(!ok, ok);
        }

        /// <summary>A question with OK and cancel buttons; callback as in ShowQuestion.</summary>
        public static void Confirm(string msg, string title, string okText, Action<bool, bool> callback) => ShowQuestion(msg, title, okText, callback, null, null);

        /// <summary>A yes/no question with a detail line; callback as in ShowQuestion. Owner is not used.</summary>
        public static void ShowAsk(string msg, string title, string detail, Action<bool, bool> callback, Window owner, object unused)
        {
            bool yes = YesNo(msg, title, detail, owner);
            callback?.Invoke(!yes, yes);
        }

        /// <summary>Asks for one line of text (WndInput) and waits; the text on OK, null on cancel. validator gives the message that keeps the box open (null: right).</summary>
        public static string Confirm(string prompt, string title, string old, object unused, Func<string, string> validator)
        {
            string text = null;
            WndInput.MyShow(title, prompt, t => text = t, old, unused, validator, null);
            return text;
        }
    }
}
