using System;

namespace EaseTalk.Common
{
    public static partial class MsgBox
    {
        /// <summary>A warning box.</summary>
        public static void Warn(string msg)
        {
            Show(msg, "警告");
        }

        /// <summary>A box the user confirms by clicking OK.</summary>
        public static void Confirm(string msg, string title = null)
        {
            Show(msg, title ?? "确认");
        }

        /// <summary>An information box; callback gets whether OK was clicked.</summary>
        public static void Info(string msg, Action<bool> callback, string title = null)
        {
            bool ok = Show(msg, title ?? "提示", null, null);
            callback?.Invoke(ok);
        }
    }
}
