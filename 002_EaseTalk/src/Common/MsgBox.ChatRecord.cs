using System.Windows;

namespace EaseTalk.Common
{
    public static partial class MsgBox
    {
        /// <summary>An error box; vcs is its caption.</summary>
        public static void Error(string msg, string vcs = null)
        {
            MessageBox.Show(msg, vcs ?? "", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static bool ShowYesNo(string msg)
        {
            return MessageBox.Show(msg, "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>An information box with an optional caption and owner.</summary>
        public static void genView(string msg, string caption, Window owner)
        {
            if (owner == null) MessageBox.Show(msg, caption ?? "");
            else MessageBox.Show(owner, msg, caption ?? "");
        }
    }
}
