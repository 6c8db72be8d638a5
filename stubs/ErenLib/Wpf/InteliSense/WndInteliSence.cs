// Stand-in for the maker's ErenLib (not to be had): the autocomplete popup of a rich text box. It
// shows the entries under the caret; Up/Down move through them (EvItemFocused), Enter, Tab or a
// double click picks one (EvItemSelected), Escape hides it.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ErenLib.Wpf.InteliSense
{
    public class WndInteliSence : Window
    {
        public static readonly RoutedEvent EvItemSelectedEvent = EventManager.RegisterRoutedEvent("EvItemSelected", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<InteliSenseData>), typeof(WndInteliSence));
        public static readonly RoutedEvent EvItemFocusedEvent = EventManager.RegisterRoutedEvent("EvItemFocused", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<InteliSenseData>), typeof(WndInteliSence));

        private readonly RichTextBox _rtb;
        private readonly ListBox _list = new ListBox();

        public WndInteliSence(RichTextBox rtb)
        {
            _rtb = rtb;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            SizeToContent = SizeToContent.WidthAndHeight;
            MaxHeight = 240;
            Content = _list;
            _list.MouseDoubleClick += (s, e) => SelectCurrent();
            _list.SelectionChanged += (s, e) =>
            {
                if (Current is InteliSenseData d) RaiseEvent(new RoutedPropertyChangedEventArgs<InteliSenseData>(null, d, EvItemFocusedEvent));
            };
            _rtb.PreviewKeyDown += Rtb_PreviewKeyDown;
            _rtb.LostKeyboardFocus += (s, e) => Hide();
        }

        public event RoutedPropertyChangedEventHandler<InteliSenseData> EvItemSelected
        {
            add { AddHandler(EvItemSelectedEvent, value); }
            remove { RemoveHandler(EvItemSelectedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<InteliSenseData> EvItemFocused
        {
            add { AddHandler(EvItemFocusedEvent, value); }
            remove { RemoveHandler(EvItemFocusedEvent, value); }
        }

        /// <summary>Shows the entries, then the extra entries (commands), under the caret; hides when there are none.</summary>
        public void MyShow(List<InteliSenseData> items, List<InteliSenseData> extraItems)
        {
            var all = (items ?? new List<InteliSenseData>()).Concat(extraItems ?? new List<InteliSenseData>()).ToList();
            if (all.Count == 0)
            {
                Hide();
                return;
            }
            _list.Items.Clear();
            foreach (var d in all)
            {
                _list.Items.Add(new ListBoxItem { Content = d.Text, ToolTip = d.ToolTip, Tag = d });
            }
            var caret = _rtb.CaretPosition.GetCharacterRect(LogicalDirection.Forward);
            var pt = _rtb.PointToScreen(new Point(caret.Left, caret.Bottom));
            Left = pt.X;
            Top = pt.Y;
            if (Owner == null) Owner = GetWindow(_rtb);
            Show();
            _list.SelectedIndex = 0;
        }

        private InteliSenseData Current => (_list.SelectedItem as ListBoxItem)?.Tag as InteliSenseData;

        private void SelectCurrent()
        {
            var d = Current;
            if (d == null) return;
            Hide();
            RaiseEvent(new RoutedPropertyChangedEventArgs<InteliSenseData>(null, d, EvItemSelectedEvent));
        }

        private void Rtb_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsVisible) return;
            switch (e.Key)
            {
                case Key.Down:
                    _list.SelectedIndex = (_list.SelectedIndex + 1) % _list.Items.Count;
                    break;
                case Key.Up:
                    _list.SelectedIndex = (_list.SelectedIndex + _list.Items.Count - 1) % _list.Items.Count;
                    break;
                case Key.Enter:
                case Key.Tab:
                    SelectCurrent();
                    break;
                case Key.Escape:
                    Hide();
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }
    }
}
