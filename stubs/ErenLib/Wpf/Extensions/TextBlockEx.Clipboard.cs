// Stand-in for the maker's ErenLib (not to be had): a text block whose right click copies a text.
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace ErenLib.Wpf.Extensions
{
    public static partial class TextBlockEx
    {
        private static readonly ConditionalWeakTable<TextBlock, string[]> _rightClickTexts = new ConditionalWeakTable<TextBlock, string[]>();

        /// <summary>A right click on the text block puts text on the clipboard (the latest text set wins).</summary>
        public static void xCopyToClipboardOnRightClick(this TextBlock tb, string text)
        {
            _rightClickTexts.GetValue(tb, k =>
            {
                k.MouseRightButtonUp += (s, e) => _rightClickTexts.GetValue(k, x => new string[1])[0].SetTextSafe();
                return new string[1];
            })[0] = text;
        }
    }
}
