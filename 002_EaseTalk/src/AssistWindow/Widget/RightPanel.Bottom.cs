namespace EaseTalk.AssistWindow.Widget
{
    public partial class RightPanel
    {
        /// <summary>
        /// Shows the goods tab's list again after the shop's goods were downloaded.
        /// </summary>
        public void RefreshCtlGoods()
        {
            ctlGoods?.Refresh();
        }

        /// <summary>
        /// Searches the goods tab by keyword, as the bottom panel's goods search did.
        /// </summary>
        public void SearchGoods(string keyword)
        {
            ctlGoods?.SearchGoods(keyword);
        }
    }
}
