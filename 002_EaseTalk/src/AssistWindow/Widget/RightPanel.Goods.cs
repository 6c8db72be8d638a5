using System.Windows.Controls;
using EaseTalk.AssistWindow.Widget.Right.Goods;

namespace EaseTalk.AssistWindow.Widget
{
    public partial class RightPanel
    {
        /// <summary>商品: the goods tab (search box, goods list, the selected goods' knowledge, knowledge search results).</summary>
        internal CtlGoods ctlGoods;

        /// <summary>
        /// Makes the goods tab for the window's desk. CtlGoods builds its content once its tab is
        /// shown (on Loaded it asks whether its TabItem is selected). As the chat record (read as the
        /// robot tab reads it) changes it shows the knowledge of the goods the buyer linked.
        /// </summary>
        internal TabItem CreateGoodsTab(WndAssist wnd)
        {
            ctlGoods = new CtlGoods(wnd.Desk, this);
            wnd.Desk.WatchChatRecord(wnd, ctlGoods.ShowTalkedGoodsKnowledge);
            return new TabItem { Header = "商品", Content = ctlGoods };
        }
    }
}
