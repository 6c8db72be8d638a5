// Stand-in for the maker's ErenLib (not to be had): walking up the visual tree.
using System.Windows;
using System.Windows.Media;

namespace ErenLib.Wpf.Extensions
{
    public static partial class DependencyObjectEx
    {
        /// <summary>The nearest ancestor of type T in the visual tree, or null.</summary>
        public static T xFindAncestor<T>(this DependencyObject obj) where T : DependencyObject
        {
            var parent = obj == null ? null : VisualTreeHelper.GetParent(obj);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }
    }
}
