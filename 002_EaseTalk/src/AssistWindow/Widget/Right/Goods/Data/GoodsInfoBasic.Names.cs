namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    public partial class GoodsInfoBasic
    {
        /// <summary>A price text as the goods list shows it (see PriceStrWithInitial): "¥" and the price without trailing zeros.</summary>
        public static string GetPriceString(string priceStr)
        {
            return "¥" + ShowPrice(priceStr.Trim());
        }

        /// <summary>The goods link the goods row inserts, copies and opens: SmartUrl for the shop.</summary>
        public string PidStr(string seller) => SmartUrl(seller);
    }
}
