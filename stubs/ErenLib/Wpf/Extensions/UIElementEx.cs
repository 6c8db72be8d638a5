// Stand-in for the maker's ErenLib (not to be had): showing or hiding an element.
using System.Windows;

namespace ErenLib.Wpf.Extensions
{
    public static partial class UIElementEx
    {
        /// <summary>Shows the element, or collapses it when visible is false.</summary>
        public static void xIsVisible(this UIElement element, bool visible)
        {
            element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
