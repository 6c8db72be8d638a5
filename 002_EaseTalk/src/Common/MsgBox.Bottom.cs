using System;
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
    }
}
