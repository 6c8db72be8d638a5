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

        /// <summary>Searches the shop's goods for the keyword (as the bottom panel's goods search asks), building the tab first when needed.</summary>
        public void SearchGoods(string keyword)
        {
            InitUi();
            ctlSearch.SearchGoods(keyword);
        }
    }
}
