// Stand-in for the maker's ErenLib (not to be had): window extensions.
using System.Reflection;
using System.Windows;

namespace ErenLib.Wpf.Extensions
{
    public static partial class WindowEx
    {
        private static readonly FieldInfo ShowingAsDialog = typeof(Window).GetField("_showingAsDialog", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>True while the window is shown by ShowDialog (DialogResult may be set).</summary>
        public static bool xIsModal(this Window wnd)
        {
            return ShowingAsDialog != null && (bool)ShowingAsDialog.GetValue(wnd);
        }
    }
}
