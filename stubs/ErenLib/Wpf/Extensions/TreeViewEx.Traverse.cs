// Stand-in for the maker's ErenLib (not to be had): walking and pruning a tree view of TreeViewItems.
using System;
using System.Linq;
using System.Windows.Controls;

namespace ErenLib.Wpf.Extensions
{
    public static partial class TreeViewEx
    {
        /// <summary>Visits the items depth first, parents before children, until visit returns false.</summary>
        public static void xTraverse(this TreeView tv, Func<TreeViewItem, bool> visit)
        {
            Traverse(tv, visit);
        }

        private static bool Traverse(ItemsControl parent, Func<TreeViewItem, bool> visit)
        {
            foreach (var item in parent.Items.OfType<TreeViewItem>().ToList())
            {
                if (!visit(item) || !Traverse(item, visit)) return false;
            }
            return true;
        }

        /// <summary>Takes the item out of the tree view or item that holds it.</summary>
        public static void xRemoveFromParent(this TreeViewItem item)
        {
            (item.Parent as ItemsControl)?.Items.Remove(item);
        }
    }
}
