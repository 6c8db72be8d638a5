namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>The goods row's "important" strip: marking is a use now, which ranks the goods first.</summary>
    partial class GoodsImportanceHelper
    {
        public partial class Item
        {
            internal void ClearUses()
            {
                Latest3UseTime = null;
                _useTimeSum = 0;
            }
        }

        /// <summary>Marks the goods important (records a use) or, when it has uses, clears them.</summary>
        public static void MarkOrUnMarkNumIid(long numiid)
        {
            Item item = Get(numiid);
            if (item != null && item.GetUseTimeMax() > 0)
            {
                item.ClearUses();
            }
            else
            {
                Record(numiid);
            }
            Cache.MarkDirty();
        }
    }
}
