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
    }
}
