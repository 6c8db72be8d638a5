// Stand-in for the maker's ErenLib (not to be had): appending coloured text to a text block.
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ErenLib.Wpf.Extensions
{
    public static partial class TextBlockEx
    {
        public static Run xAppendText(this TextBlock tb, string text, Brush foreground = null)
        {
            var run = new Run(text);
            if (foreground != null) run.Foreground = foreground;
            tb.Inlines.Add(run);
            return run;
        }

        /// <summary>A text block starting with the formatted text in light gray.</summary>
        public static TextBlock CreateLightGray(string format, params object[] args)
        {
            var tb = new TextBlock();
            tb.xAppendText(args.Length == 0 ? format : string.Format(format, args), Brushes.LightGray);
            return tb;
        }

        /// <summary>Appends the links, each after a space.</summary>
        public static void xAppendLinksToTextBlock(this TextBlock tb, params Hyperlink[] links)
        {
            foreach (var link in links)
            {
                tb.Inlines.Add(new Run(" "));
                tb.Inlines.Add(link);
            }
        }
    }
}
