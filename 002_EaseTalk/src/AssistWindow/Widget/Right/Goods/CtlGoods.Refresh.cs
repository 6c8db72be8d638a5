using System.Windows.Controls;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using ErenLib.Wpf.Extensions;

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

        /// <summary>
        /// For the desk's chat record changes (any thread), with the record's dialog: shows the goods
        /// tab with the goods the buyer just linked and their knowledge, when the option asks for it,
        /// through the goods search by id (which waits for the tab's build).
        /// </summary>
        internal void ShowTalkedGoodsKnowledge(HistoryChatRecord.Dialog dialog)
        {
            var numiid = ChatRecordGoodsLinkDetector.GetTalkedGoods(_desk, dialog);
            if (numiid == null) return;
            DispatcherEx.xInvoke(() => SearchGoods("__iid__" + numiid.Value));
        }

        /// <summary>Shows the goods tab with the shop's goods found for the keyword (as the bottom panel's goods search asks); a tab not built yet searches it once built.</summary>
        public void SearchGoods(string keyword)
        {
            if (Parent is TabItem tab) tab.IsSelected = true;
            ctlSearch.SearchGoods(keyword);
        }
    }
}
