// Stand-in for the maker's ErenLib (not to be had): asking the user where to save a file.
using Microsoft.Win32;

namespace ErenLib.Wpf.Extensions
{
    public static class SaveFileDialogEx
    {
        /// <summary>
        /// Shows the save dialog with the title, filter ("text|*.ext", else none) and proposed file
        /// name; returns the chosen full path, or null when the user cancels.
        /// </summary>
        public static string GetSaveFilename(string title, string filter, string defaultFileName)
        {
            var dlg = new SaveFileDialog
            {
                Title = title,
                FileName = defaultFileName,
                Filter = filter != null && filter.Contains("|") ? filter : ""
            };
            return dlg.ShowDialog() == true ? dlg.FileName : null;
        }
    }
}
