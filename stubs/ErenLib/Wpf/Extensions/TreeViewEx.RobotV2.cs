// Stand-in for the maker's ErenLib (not to be had): the light gray item of the V2 rule test tree.
using System.Windows.Controls;

namespace ErenLib.Wpf.Extensions
{
    public static partial class TreeViewEx
    {
        /// <summary>Appends an item whose header is the text in light gray.</summary>
        public static TreeViewItem xAppendLightGrayTextItem(this ItemsControl parent, string text)
        {
            return parent.xAppend(TextBlockEx.CreateLightGray("{0}", text));
        }
    }
}
