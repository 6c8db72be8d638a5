// Stand-in for the Extended WPF Toolkit (not served here): a text box that shows a grey hint
// (Watermark) while it is empty and has no focus.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            "Watermark", typeof(object), typeof(WatermarkTextBox), new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).ShowWatermark()));

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public WatermarkTextBox()
        {
            TextChanged += (s, e) => ShowWatermark();
            GotKeyboardFocus += (s, e) => ShowWatermark();
            LostKeyboardFocus += (s, e) => ShowWatermark();
        }

        void ShowWatermark()
        {
            if (Watermark != null && string.IsNullOrEmpty(Text) && !IsKeyboardFocused)
            {
                var hint = new TextBlock { Text = Watermark.ToString(), Foreground = Brushes.Gray, Margin = new Thickness(2, 0, 0, 0) };
                Background = new VisualBrush(hint) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Center };
            }
            else
            {
                ClearValue(BackgroundProperty);
            }
        }
    }
}
