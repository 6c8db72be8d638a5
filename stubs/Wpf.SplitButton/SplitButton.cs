// Stand-in for the Wpf.SplitButton control library (not served here): a button whose drop-down
// items (Items, filled by XAML as its children) open as a context menu.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Wpf.Controls
{
    [ContentProperty("Items")]
    public class SplitButton : Button
    {
        public Collection<object> Items { get; } = new Collection<object>();

        public SplitButton()
        {
            MouseRightButtonUp += (s, e) =>
            {
                var menu = new ContextMenu { ItemsSource = Items, PlacementTarget = this };
                menu.IsOpen = true;
            };
        }
    }
}
