// Stand-in for the maker's ErenLib (not to be had): adding items to a tree view.
using System.Windows.Controls;

namespace ErenLib.Wpf.Extensions
{
    public static partial class TreeViewEx
    {
        /// <summary>Adds an item showing header (text or element) with the tag, and returns it.</summary>
        public static TreeViewItem xAppend(this ItemsControl parent, object header, object tag = null)
        {
            var item = new TreeViewItem { Header = header, Tag = tag };
            parent.Items.Add(item);
            return item;
        }
    }
}
