// Stand-in for the maker's ErenLib (not to be had): one editable line of a CtlAddRemoveableGroup,
// a rich text box with buttons to add a line after it or remove it. Entering and leaving the box
// raise the bubbling edit-mode events; leaving it validates the text, and a handler that sets
// SyntaxErrorExp marks the line as wrong.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ErenLib.Wpf.Controls
{
    public class CtlAddRemoveable : UserControl
    {
        public class RoutedValidateEventArgs : RoutedEventArgs
        {
            public RoutedValidateEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }

            /// <summary>Set by a handler when the text is wrong.</summary>
            public CtlRichTextBox.SyntaxErrorException SyntaxErrorExp;
        }

        public delegate void RoutedValidateEventHandler(object sender, RoutedValidateEventArgs e);

        public static readonly RoutedEvent IntoEditModeEvent = EventManager.RegisterRoutedEvent("IntoEditMode", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CtlAddRemoveable));
        public static readonly RoutedEvent ExitEditModeEvent = EventManager.RegisterRoutedEvent("ExitEditMode", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CtlAddRemoveable));
        public static readonly RoutedEvent ValidateEvent = EventManager.RegisterRoutedEvent("Validate", RoutingStrategy.Bubble, typeof(RoutedValidateEventHandler), typeof(CtlAddRemoveable));

        public readonly CtlRichTextBox rtb = new CtlRichTextBox { AcceptsReturn = false, MinWidth = 200 };
        private readonly Brush _normalBorder;

        /// <summary>The error of the last validation; null when the text is right.</summary>
        public CtlRichTextBox.SyntaxErrorException Error { get; private set; }

        public CtlAddRemoveable(CtlAddRemoveableGroup group, string text)
        {
            rtb.Text = text ?? "";
            _normalBorder = rtb.BorderBrush;
            var btnAdd = new Button { Content = "+", Width = 22, Margin = new Thickness(2, 0, 0, 0) };
            btnAdd.Click += (s, e) => group.InsertAfter(this, "");
            var btnRemove = new Button { Content = "-", Width = 22, Margin = new Thickness(2, 0, 0, 0) };
            btnRemove.Click += (s, e) => group.Remove(this);
            var panel = new DockPanel { Margin = new Thickness(0, 1, 0, 1) };
            DockPanel.SetDock(btnRemove, Dock.Right);
            DockPanel.SetDock(btnAdd, Dock.Right);
            panel.Children.Add(btnRemove);
            panel.Children.Add(btnAdd);
            panel.Children.Add(rtb);
            Content = panel;
            rtb.GotKeyboardFocus += (s, e) => RaiseEvent(new RoutedEventArgs(IntoEditModeEvent, this));
            rtb.LostKeyboardFocus += (s, e) =>
            {
                RaiseEvent(new RoutedEventArgs(ExitEditModeEvent, this));
                Validate();
            };
        }

        public string Text => rtb.Text;

        /// <summary>Asks the handlers whether the text is right, and marks it; true when it is wrong.</summary>
        public bool Validate()
        {
            var args = new RoutedValidateEventArgs(ValidateEvent) { Source = this };
            if (!string.IsNullOrWhiteSpace(Text)) RaiseEvent(args);
            Error = args.SyntaxErrorExp;
            rtb.BorderBrush = Error == null ? _normalBorder : Brushes.Red;
            rtb.ToolTip = Error?.Message;
            return Error != null;
        }
    }
}
