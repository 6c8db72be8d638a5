using System;
using System.Windows;

namespace EaseTalk.Common
{
    public static partial class MsgBox
    {
        /// <summary>An information box; like the other boxes it is topmost on the screen, so owner is not used.</summary>
        public static void Information(string msg, Window owner)
        {
            Show(msg, "提示");
        }

        public static void Warning(string msg)
        {
            Show(msg, "警告");
        }

        /// <summary>A warning the user accepts or declines; callback gets whether OK was clicked.</summary>
        public static void Warning(string msg, Action<bool> callback)
        {
            bool ok = Show(msg, "警告", null, "取消");
            callback?.Invoke(ok);
        }
    }
}
