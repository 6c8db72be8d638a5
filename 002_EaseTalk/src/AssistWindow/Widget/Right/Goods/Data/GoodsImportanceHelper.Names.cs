namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>The names the goods list and the weight store call the importance store by.</summary>
    partial class GoodsImportanceHelper
    {
        public partial class Item
        {
            /// <summary>How important the item is to the seller: the time of its latest use (0 if never used).</summary>
            public long GetImportance() => GetUseTimeMax();
        }

        public static Item GetItem(long numiid) => Get(numiid);

        public static void IncreSoldQuantity(long numiid, long latest) => RecordSoldQuantity(numiid, latest);
    }
}
