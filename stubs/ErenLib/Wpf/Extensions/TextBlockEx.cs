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
    }
}
