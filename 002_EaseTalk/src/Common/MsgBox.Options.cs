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
    }
}
