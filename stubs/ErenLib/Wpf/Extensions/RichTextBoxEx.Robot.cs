// Stand-in for the maker's ErenLib (not to be had): reading a rich text box's plain text around
// the caret, and ranges by character index.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ErenLib.Extensions;

namespace ErenLib.Wpf.Extensions
{
    public static partial class RichTextBoxEx
    {
        private static string TrimEnd(string s) => s.EndsWith("\r\n") ? s.Substring(0, s.Length - 2) : s;

        /// <summary>The whole text, without the trailing line break WPF adds.</summary>
        public static string GetText(this RichTextBox rtb)
        {
            return TrimEnd(new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd).Text);
        }

        public static string GetTextBeforeCaret(this RichTextBox rtb)
        {
            return new TextRange(rtb.Document.ContentStart, rtb.CaretPosition).Text;
        }

        public static string GetTextAfterCaret(this RichTextBox rtb)
        {
            return TrimEnd(new TextRange(rtb.CaretPosition, rtb.Document.ContentEnd).Text);
        }

        /// <summary>At most length characters right before the pointer.</summary>
        public static string GetTextBeforePointer(this RichTextBox rtb, TextPointer pointer, int length)
        {
            var s = new TextRange(rtb.Document.ContentStart, pointer).Text;
            return s.Length <= length ? s : s.Substring(s.Length - length);
        }

        /// <summary>At most length characters right after the pointer.</summary>
        public static string GetTextAfterPointer(this RichTextBox rtb, TextPointer pointer, int length)
        {
            var s = TrimEnd(new TextRange(pointer, rtb.Document.ContentEnd).Text);
            return s.Length <= length ? s : s.Substring(0, length);
        }

        /// <summary>The range of length characters from the pointer.</summary>
        public static TextRange GetRange(this RichTextBox rtb, TextPointer start, int length)
        {
            var offset = new TextRange(rtb.Document.ContentStart, start).Text.Length;
            return rtb.GetRange(offset, length);
        }

        /// <summary>The range of length characters from the character index start of the text.</summary>
        public static TextRange GetRange(this RichTextBox rtb, int start, int length)
        {
            var from = rtb.Document.ContentStart.GetPositionAtCharOffset(start, LogicalDirection.Forward);
            var to = rtb.Document.ContentStart.GetPositionAtCharOffset(start + length, LogicalDirection.Backward);
            return new TextRange(from, to);
        }

        /// <summary>Rewrites the text with its full-width characters made half-width.</summary>
        public static void ReplaceTextToBanJiao(this RichTextBox rtb)
        {
            rtb.SetText(rtb.GetText().xToBanJiao());
        }

        /// <summary>The window that holds the element (or the window itself), or null.</summary>
        public static Window xFindParentWindow(this DependencyObject d)
        {
            return d as Window ?? Window.GetWindow(d);
        }
    }
}
