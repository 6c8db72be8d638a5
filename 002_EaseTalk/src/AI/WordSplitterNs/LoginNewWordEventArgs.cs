using System;

namespace EaseTalk.AI.WordSplitterNs
{
    /// <summary>
    /// Raised by ChineseWordSplitter when it has learned a new word.
    /// </summary>
    public class LoginNewWordEventArgs : EventArgs
    {
        public LoginNewWordEventArgs(string word)
        {
            Word = word;
        }

        public string Word { get; private set; }

        public override string ToString()
        {
            return Word;
        }
    }
}
