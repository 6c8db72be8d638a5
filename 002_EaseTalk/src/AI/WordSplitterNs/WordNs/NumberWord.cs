namespace EaseTalk.AI.WordSplitterNs.WordNs
{
    /// <summary>
    /// A number such as "12" or "3.5".
    /// </summary>
    public class NumberWord : TextWord, IAtomicTextWord
    {
        public NumberWord(string text) : base(text) { }
    }
}
