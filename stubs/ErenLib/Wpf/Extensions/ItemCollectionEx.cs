// Stand-in for the maker's ErenLib (not to be had): filling a list or combo box.
using System.Collections;
using System.Windows.Controls;

namespace ErenLib.Wpf.Extensions
{
    public static partial class ItemCollectionEx
    {
        /// <summary>Adds the items in their order; null adds nothing.</summary>
        public static void xAddRange(this ItemCollection col, IEnumerable items)
        {
            if (items == null) return;
            foreach (var item in items) col.Add(item);
        }
    }
}
