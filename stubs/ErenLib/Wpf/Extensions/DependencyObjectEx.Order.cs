// Stand-in for the maker's ErenLib (not to be had): walking up the visual tree from the object itself.
using System.Windows;

namespace ErenLib.Wpf.Extensions
{
    public static partial class DependencyObjectEx
    {
        /// <summary>The object itself when it is a T, else its nearest ancestor of type T, or null.</summary>
        public static T xFindAncestorFromMe<T>(this DependencyObject obj) where T : DependencyObject
        {
            return obj as T ?? obj.xFindAncestor<T>();
        }
    }
}
