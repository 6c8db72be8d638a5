// Stand-in for the maker's ErenLib (not to be had): a rich text box that edits plain text and
// marks syntax errors of what was typed.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ErenLib.Extensions;
using ErenLib.Wpf.Extensions;

namespace ErenLib.Wpf.Controls
{
    public partial class CtlRichTextBox : RichTextBox
    {
        /// <summary>
        /// A syntax error in a text: the message and the range [Start, Start + Length) it covers.
        /// </summary>
        public class SyntaxErrorException : Exception
        {
            public SyntaxErrorException(string text, string msg, int start, int length) : base(msg)
            {
                Text = text;
                Start = start;
                Length = length;
            }

            public string Text { get; private set; }

            public int Start { get; private set; }

            public int Length { get; private set; }

            /// <summary>The part of the text the error covers.</summary>
            public string ErrorText => Text.Substring(Start, Math.Min(Length, Text.Length - Start));
        }

        public CtlRichTextBox()
        {
            PreviewKeyUp += (s, e) => RaiseCaretMoveByHuman();
            PreviewMouseUp += (s, e) => RaiseCaretMoveByHuman();
        }

        /// <summary>
        /// Raised after the user moved the caret or typed (key or mouse), not when code moves it.
        /// </summary>
        public event RoutedEventHandler EvCaretMoveByHuman;

        private void RaiseCaretMoveByHuman()
        {
            EvCaretMoveByHuman?.Invoke(this, new RoutedEventArgs());
        }

        public string GetTextBeforeCaret()
        {
            return new TextRange(Document.ContentStart, CaretPosition).Text;
        }

        public string GetTextAfterCaret()
        {
            var s = new TextRange(CaretPosition, Document.ContentEnd).Text;
            return s.EndsWith("\r\n") ? s.Substring(0, s.Length - 2) : s;
        }

        /// <summary>At most length characters right before the pointer.</summary>
        public string GetTextBeforePointer(TextPointer pointer, int length)
        {
            var s = new TextRange(Document.ContentStart, pointer).Text;
            return s.Length <= length ? s : s.Substring(s.Length - length);
        }

        /// <summary>At most length characters right after the pointer.</summary>
        public string GetTextAfterPointer(TextPointer pointer, int length)
        {
            var s = new TextRange(pointer, Document.ContentEnd).Text;
            if (s.EndsWith("\r\n")) s = s.Substring(0, s.Length - 2);
            return s.Length <= length ? s : s.Substring(0, length);
        }

        /// <summary>The range of length characters from the pointer.</summary>
        public TextRange GetRange(TextPointer start, int length)
        {
            var offset = new TextRange(Document.ContentStart, start).Text.Length;
            return GetRange(offset, length);
        }

        /// <summary>The range of length characters from the character index start of the text.</summary>
        public TextRange GetRange(int start, int length)
        {
            var from = Document.ContentStart.GetPositionAtCharOffset(start, LogicalDirection.Forward);
            var to = Document.ContentStart.GetPositionAtCharOffset(start + length, LogicalDirection.Backward);
            return new TextRange(from, to);
        }

        /// <summary>Rewrites the text with its full-width characters made half-width.</summary>
        public void ReplaceTextToBanJiao()
        {
            Text = Text.xToBanJiao();
        }

        /// <summary>The whole text, without the trailing line break WPF adds.</summary>
        public string Text
        {
            get
            {
                var s = new TextRange(Document.ContentStart, Document.ContentEnd).Text;
                return s.EndsWith("\r\n") ? s.Substring(0, s.Length - 2) : s;
            }
            set
            {
                Document.Blocks.Clear();
                Document.Blocks.Add(new Paragraph(new Run(value ?? "")));
            }
        }
    }
}
