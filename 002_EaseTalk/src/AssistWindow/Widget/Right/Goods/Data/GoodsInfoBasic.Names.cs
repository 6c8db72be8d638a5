namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    public partial class GoodsInfoBasic
    {
        /// <summary>A price text as the goods list shows it (see PriceStrWithInitial): "¥" and the price without trailing zeros.</summary>
        public static string GetPriceString(string priceStr)
        {
            return "¥" + ShowPrice(priceStr.Trim());
        }
    }
}
