// Stand-in for the maker's ErenLib (not to be had): the open-file dialog in one call.
using Microsoft.Win32;

namespace ErenLib.Wpf.Extensions
{
    public static class OpenFileDialogEx
    {
        /// <summary>The file the user picks (title, filter as in FileDialog.Filter); null when cancelled.</summary>
        public static string GetOpenFileName(string title, string filter, string initialDirectory = null)
        {
            var dlg = new OpenFileDialog { Title = title, Filter = filter.TrimEnd('|'), InitialDirectory = initialDirectory ?? "" };
            return dlg.ShowDialog() == true ? dlg.FileName : null;
        }
    }
}
