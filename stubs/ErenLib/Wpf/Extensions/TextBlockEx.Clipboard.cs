// Stand-in for the maker's ErenLib (not to be had): a text block whose right click copies a text.
using System.Windows.Controls;

namespace ErenLib.Wpf.Extensions
{
    public static partial class TextBlockEx
    {
        /// <summary>A right click on the text block puts text on the clipboard (the latest text set wins).</summary>
        public static void xCopyToClipboardOnRightClick(this TextBlock tb, string text)
        {
            tb.Tag = text;
            tb.MouseRightButtonUp -= CopyTagOnRightClick;
            tb.MouseRightButtonUp += CopyTagOnRightClick;
        }

        private static void CopyTagOnRightClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ((sender as TextBlock)?.Tag as string).SetTextSafe();
        }
    }
}
