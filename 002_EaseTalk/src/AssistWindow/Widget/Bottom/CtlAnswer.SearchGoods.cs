using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;

namespace EaseTalk.AssistWindow.Widget.Bottom
{
    public partial class CtlAnswer
    {
        /// <summary>The goods found by the bottom panel's goods search, one line each.</summary>
        internal ListBox lbxGoods = new ListBox();

        /// <summary>Shows the goods found for the input box's text (title and price), in their order.</summary>
        public void ShowGoods(List<GoodsInfoBasic> goodsList)
        {
            lbxGoods.ItemsSource = goodsList.Select(g => g.Title + "  " + g.PriceStrWithInitial).ToList();
        }
    }
}
