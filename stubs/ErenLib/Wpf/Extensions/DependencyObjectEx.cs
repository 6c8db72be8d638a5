// Stand-in for the maker's ErenLib (not to be had): walking up the element tree.
using System.Windows;
using System.Windows.Media;

namespace ErenLib.Wpf.Extensions
{
    public static partial class DependencyObjectEx
    {
        /// <summary>
        /// The nearest ancestor of type T, or null: up the logical tree where an element has a
        /// logical parent (so a tab's content finds its TabItem, which does not hold it visually),
        /// else up the visual tree.
        /// </summary>
        public static T xFindAncestor<T>(this DependencyObject obj) where T : DependencyObject
        {
            var parent = obj == null ? null : ParentOf(obj);
            while (parent != null && !(parent is T))
            {
                parent = ParentOf(parent);
            }
            return parent as T;
        }

        private static DependencyObject ParentOf(DependencyObject obj)
        {
            return LogicalTreeHelper.GetParent(obj) ?? VisualTreeHelper.GetParent(obj);
        }
    }
}
