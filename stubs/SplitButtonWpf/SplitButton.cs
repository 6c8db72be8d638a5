// Stand-in for SplitButtonWpf (Delay.SplitButton, not served here): a button that clicks as a
// button and, on its right-hand arrow or a right click, drops down a menu of ButtonMenuItemsSource.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Delay
{
    public class SplitButton : Button
    {
        readonly ContextMenu _menu = new ContextMenu();

        public SplitButton()
        {
            ButtonMenuItemsSource = new Collection<object>();
            _menu.PlacementTarget = this;
            _menu.Placement = PlacementMode.Bottom;
            ContextMenu = _menu;
            ContextMenuOpening += (s, e) => FillMenu();
        }

        /// <summary>The items of the drop-down menu.</summary>
        public Collection<object> ButtonMenuItemsSource { get; set; }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The last 16 pixels are the arrow that opens the menu.
            if (e.GetPosition(this).X >= ActualWidth - 16 && ButtonMenuItemsSource.Count > 0)
            {
                FillMenu();
                _menu.IsOpen = true;
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        void FillMenu()
        {
            if (_menu.Items.Count == ButtonMenuItemsSource.Count) return;
            _menu.Items.Clear();
            foreach (var item in ButtonMenuItemsSource) _menu.Items.Add(item);
        }
    }
}
