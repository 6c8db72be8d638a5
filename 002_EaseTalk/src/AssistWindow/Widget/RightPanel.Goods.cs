using System.Windows.Controls;
using EaseTalk.AssistWindow.Widget.Right.Goods;

namespace EaseTalk.AssistWindow.Widget
{
    public partial class RightPanel
    {
        /// <summary>商品: the goods tab (search box, goods list, the selected goods' knowledge, knowledge search results).</summary>
        internal CtlGoods ctlGoods;

        /// <summary>
        /// Makes the goods tab for the window's desk. CtlGoods builds its content when its tab is
        /// shown (it asks its TabItem), so the panel's tab control builds it when the tab is selected.
        /// </summary>
        internal TabItem CreateGoodsTab(WndAssist wnd)
        {
            ctlGoods = new CtlGoods(wnd.Desk, this);
            var tab = new TabItem { Header = "商品", Content = ctlGoods };
            tabControl.SelectionChanged += (s, e) =>
            {
                if (e.OriginalSource == tabControl && tabControl.SelectedItem == tab) ctlGoods.InitUi();
            };
            return tab;
        }
    }
}
