namespace EaseTalk.AssistWindow.Widget
{
    public partial class RightPanel
    {
        /// <summary>
        /// Shows the goods tab's list again after the shop's goods were downloaded. The goods tab
        /// (CtlGoods) is not in the build yet, so there is nothing shown to refresh.
        /// </summary>
        public void RefreshCtlGoods()
        {
        }

        /// <summary>
        /// Searches the goods tab by keyword, as the bottom panel's goods search did. The goods tab
        /// (CtlGoods) is not in the build yet, so there is nothing to search in.
        /// </summary>
        public void SearchGoods(string keyword)
        {
        }
    }
}
