// Stand-in for the maker's ErenLib (not to be had): list boxes whose items fill the width.
using System.Windows;
using System.Windows.Controls;

namespace ErenLib.Wpf.Extensions
{
    public static class ListBoxEx
    {
        /// <summary>Stretches the items to the list's width.</summary>
        public static void xSetItemStrech(this ListBox listBox)
        {
            listBox.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        }
    }
}
