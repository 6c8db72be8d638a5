using System.Collections.Generic;
using System.Windows.Controls;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;

namespace EaseTalk.AssistWindow.Widget.Bottom
{
    public partial class CtlAnswer
    {
        /// <summary>
        /// Lists the goods found for the input box's text in their order, one item each (title and
        /// price), in place of the answers; each item's Tag is its goods.
        /// </summary>
        public void ShowGoods(List<GoodsInfoBasic> goodsList)
        {
            lbAnswers.Items.Clear();
            foreach (var goods in goodsList)
            {
                lbAnswers.Items.Add(new ListBoxItem { Content = goods.Title + "  " + goods.PriceStrWithInitial, Tag = goods });
            }
        }
    }
}
