// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit, not served here): the three controls
// the windows name, built on plain WPF controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A TextBox that shows its Watermark as a tooltip-like hint while it is empty.</summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register(nameof(Watermark), typeof(object), typeof(WatermarkTextBox),
                new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).ShowWatermark()));

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public WatermarkTextBox()
        {
            TextChanged += (s, e) => ShowWatermark();
        }

        private void ShowWatermark()
        {
            ToolTip = string.IsNullOrEmpty(Text) ? Watermark : null;
        }
    }

    /// <summary>A button with a drop-down part that opens DropDownContent in a popup.</summary>
    [ContentProperty(nameof(Content))]
    public class SplitButton : Button
    {
        private readonly Popup _popup = new Popup { StaysOpen = false };

        public object DropDownContent
        {
            get { return _popup.Child; }
            set { _popup.Child = value as UIElement; }
        }

        public bool IsOpen
        {
            get { return _popup.IsOpen; }
            set { _popup.IsOpen = value; }
        }

        public SplitButton()
        {
            _popup.PlacementTarget = this;
            MouseRightButtonUp += (s, e) => IsOpen = true;
        }
    }

    /// <summary>Shows a "busy" overlay over its content while IsBusy is true.</summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(BusyIndicator),
                new PropertyMetadata(false, (d, e) => ((BusyIndicator)d).Cursor = (bool)e.NewValue ? System.Windows.Input.Cursors.Wait : null));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }
}
