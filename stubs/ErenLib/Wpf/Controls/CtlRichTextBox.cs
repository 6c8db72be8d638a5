// Stand-in for the maker's ErenLib (not to be had): a rich text box that edits plain text and
// marks syntax errors of what was typed.
using System;
using System.Windows.Controls;
using System.Windows.Documents;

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
