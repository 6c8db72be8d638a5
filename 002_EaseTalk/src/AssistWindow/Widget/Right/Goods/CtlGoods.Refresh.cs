using System.Windows.Controls;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    public partial class CtlGoods
    {
        /// <summary>Shows the goods and knowledge again from the store (after a download or an import): the last search and the selected goods' knowledge.</summary>
        public void Refresh()
        {
            if (_isUiInited)
            {
                ctlSearch.SearchAgain();
                ctlKnowledges.Refresh();
            }
        }

        /// <summary>Shows the goods tab with the shop's goods found for the keyword (as the bottom panel's goods search asks); a tab not built yet searches it once built.</summary>
        public void SearchGoods(string keyword)
        {
            if (Parent is TabItem tab) tab.IsSelected = true;
            ctlSearch.SearchGoods(keyword);
        }
    }
}
