namespace EaseTalk.Common.Trivial
{
    /// <summary>
    /// An item with the score it was given, for ranking.
    /// </summary>
    public class ItemScore<T>
    {
        public ItemScore(T item, double score)
        {
            Item = item;
            Score = score;
        }

        public T Item { get; private set; }

        public double Score { get; set; }
    }
}
