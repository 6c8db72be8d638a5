// Stand-in for the maker's ErenLib (not to be had): replacing a rich text box's whole text.
using System.Windows.Controls;
using System.Windows.Documents;

namespace ErenLib.Wpf.Extensions
{
    public static partial class RichTextBoxEx
    {
        /// <summary>Replaces the document by one holding text (none for "").</summary>
        public static void SetText(this RichTextBox rtb, string text)
        {
            rtb.Document.Blocks.Clear();
            if (!string.IsNullOrEmpty(text)) rtb.Document.Blocks.Add(new Paragraph(new Run(text)));
        }
    }
}
