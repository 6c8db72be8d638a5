// Stand-in for the SplitButtonWpf control library (not served here): a button whose drop-down
// items (ButtonMenuItemsSource) open as a context menu.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Delay
{
    public class SplitButton : Button
    {
        // The setter lets XAML fill the items as a property element.
        public Collection<object> ButtonMenuItemsSource { get; set; } = new Collection<object>();

        public SplitButton()
        {
            MouseRightButtonUp += (s, e) =>
            {
                var menu = new ContextMenu { ItemsSource = ButtonMenuItemsSource, PlacementTarget = this };
                menu.IsOpen = true;
            };
        }
    }
}
