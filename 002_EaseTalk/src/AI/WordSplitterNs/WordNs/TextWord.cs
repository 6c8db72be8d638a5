namespace EaseTalk.AI.WordSplitterNs.WordNs
{
    /// <summary>
    /// A word found by the word splitter: a dictionary word, a learned word or a single character.
    /// </summary>
    public class TextWord
    {
        public TextWord(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
