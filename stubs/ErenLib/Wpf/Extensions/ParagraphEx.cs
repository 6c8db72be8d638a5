// Stand-in for the maker's ErenLib (not to be had): appending coloured text to a paragraph.
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ErenLib.Wpf.Extensions
{
    public static partial class ParagraphEx
    {
        public static Run xAppendText(this Paragraph para, string text, Brush foreground = null)
        {
            var run = new Run(text);
            if (foreground != null) run.Foreground = foreground;
            para.Inlines.Add(run);
            return run;
        }

        public static Run xAppendBoldText(this Paragraph para, string text, Brush foreground = null)
        {
            var run = para.xAppendText(text, foreground);
            run.FontWeight = FontWeights.Bold;
            return run;
        }

        public static void xAppendLineBreak(this Paragraph para)
        {
            para.Inlines.Add(new LineBreak());
        }
    }
}
