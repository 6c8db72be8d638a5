using System;
using System.Windows;
using EaseTalk.Common.Windows;

namespace EaseTalk.Common
{
    /// <summary>The boxes the goods tab (goods, knowledge, its import and editor) calls.</summary>
    public static partial class MsgBox
    {
        /// <summary>A warning box with a title; callback gets true once it is closed. The box is not tied to owner.</summary>
        public static void Warning(string msg, string title, Window owner, Action<bool> callback)
        {
            Show(msg, title, null, null);
            callback?.Invoke(true);
        }

        /// <summary>A yes/no question; callback gets whether the user said yes.</summary>
        public static void Ask(string msg, Action<bool> callback)
        {
            bool yes = Show(msg, "询问", "是", "否");
            callback?.Invoke(yes);
        }
    }
}
