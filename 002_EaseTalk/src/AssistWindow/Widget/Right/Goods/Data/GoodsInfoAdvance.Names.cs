namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>The names the exporters call the goods' outer code by: for goods without an outer id of their own, the sorted outer ids of the SKUs.</summary>
    public partial class GoodsInfoAdvance
    {
        public string getTaobaoCode() => AllSkuId();
    }
}
