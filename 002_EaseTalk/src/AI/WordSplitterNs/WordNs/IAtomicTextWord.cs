namespace EaseTalk.AI.WordSplitterNs.WordNs
{
    /// <summary>
    /// A word that is never cut: a synonym window starts and ends only at its edges.
    /// </summary>
    public interface IAtomicTextWord
    {
    }
}
