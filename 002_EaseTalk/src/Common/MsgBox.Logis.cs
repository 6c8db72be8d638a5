using System;
using System.Windows;
using System.Windows.Threading;

namespace EaseTalk.Common
{
    public static partial class MsgBox
    {
        /// <summary>
        /// Shows the text from the UI thread's queue and returns at once, so a long download that
        /// reports does not wait for the user.
        /// </summary>
        public static void ShowAsyncText(string text)
        {
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(new Action(() => Show(text)));
        }

        /// <summary>A box with one button labelled okText.</summary>
        public static void Show(string msg, string title, string okText)
        {
            Show(msg, title, okText, null);
        }

        /// <summary>A box with one button; callback gets whether it was clicked (not closed).</summary>
        public static void Show(string msg, Action<bool> callback)
        {
            bool ok = Show(msg, null, null, null);
            callback?.Invoke(ok);
        }

        public static void Msg(string msg)
        {
            Show(msg);
        }

        /// <summary>A box with an OK button; like the other boxes it is topmost on the screen, so owner is not used.</summary>
        public static void Ok(string msg, Window owner = null)
        {
            Show(msg);
        }

        /// <summary>A question with its detail below it; true when the user answers yes. The owner is not used.</summary>
        public static bool YesNo(string question, string title, string detail, Window owner)
        {
            return Show(question + Environment.NewLine + detail, title, "是", "否");
        }
    }
}
