// Stand-in for the maker's ErenLib (not to be had): a text block that acts as a link. A left click
// raises Click, a double click raises DoubleClick as well; with IsHoverHighlight the text is
// underlined under the mouse and the cursor is a hand.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ErenLib.Wpf.Controls
{
    public class CtlHoverableTextBlock : TextBlock
    {
        public event RoutedEventHandler Click;
        public event RoutedEventHandler DoubleClick;

        public bool IsHoverHighlight { get; set; }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (IsHoverHighlight)
            {
                TextDecorations = System.Windows.TextDecorations.Underline;
                Cursor = Cursors.Hand;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            TextDecorations = null;
            Cursor = null;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ClickCount == 2) DoubleClick?.Invoke(this, new RoutedEventArgs());
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }
}
