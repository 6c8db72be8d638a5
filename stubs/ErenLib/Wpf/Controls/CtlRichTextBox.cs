// Stand-in for the maker's ErenLib (not to be had): a rich text box that edits plain text and
// marks syntax errors of what was typed. Its caret and text helpers are RichTextBoxEx extensions.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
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

        /// <summary>The whole text, without the trailing line break WPF adds.</summary>
        public string Text
        {
            get { return this.GetText(); }
            set { this.SetText(value ?? ""); }
        }
    }
}
