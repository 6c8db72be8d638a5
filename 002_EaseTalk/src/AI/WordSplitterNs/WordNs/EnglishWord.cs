namespace EaseTalk.AI.WordSplitterNs.WordNs
{
    /// <summary>
    /// A run of Latin letters, such as "xl" or "iphone".
    /// </summary>
    public class EnglishWord : TextWord, IAtomicTextWord
    {
        public EnglishWord(string text) : base(text) { }
    }
}
