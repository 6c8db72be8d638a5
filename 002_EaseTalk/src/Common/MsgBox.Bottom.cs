using System;
using EaseTalk.Common.Windows;
using ErenLib.Wpf.Extensions;

namespace EaseTalk.Common
{
    public static partial class MsgBox
    {
        /// <summary>Show(msg, title, unused, onOk) on the UI thread, for callers on a worker thread.</summary>
        public static void ShowMsg(string msg, string title, object unused, Action onOk)
        {
            DispatcherEx.xInvoke(() => Show(msg, title, unused, onOk));
        }

        /// <summary>
        /// Asks for one line of text (WndInput, modal): the text on OK, null on cancel. The validator
        /// gives a message that keeps the box open while the text is wrong (null: right).
        /// </summary>
        public static string InputText(string title, string prompt, string old = null, object unused = null, Func<string, string> validator = null)
        {
            string result = null;
            WndInput.MyShow(title, prompt, r => result = r, old, unused, validator, null);
            return result;
        }
    }
}
