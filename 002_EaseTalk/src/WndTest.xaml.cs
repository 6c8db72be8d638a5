/*
 * Shows the window's DPI scale factor in its title when it loads.
 */
using System.Windows;
using System.Windows.Media;

namespace EaseTalk;

/// <summary>
///     WndTest.xaml 的交互逻辑
/// </summary>
public partial class WndTest
{
    public WndTest()
    {
        InitializeComponent();
    }

    private double GetScale()
    {
        using var g = System.Drawing.Graphics.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        // The factor is relative to 96 DPI, so 144 DPI gives 1.5.
        return g.DpiX / 96;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        Title = $"System DPI = {GetScale()}";
    }
}
