// Stand-in for the maker's ErenLib (not to be had): passing a mouse press on to an element.
using System.Windows;
using System.Windows.Input;

namespace ErenLib.Wpf.Extensions
{
    public static partial class UIElementEx
    {
        /// <summary>Raises MouseDown on the element for the press e (e.g. when a child would swallow it).</summary>
        public static void xRaiseMouseDownEvent(this UIElement element, MouseButtonEventArgs e)
        {
            element.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton)
            {
                RoutedEvent = UIElement.MouseDownEvent,
                Source = element
            });
        }
    }
}
