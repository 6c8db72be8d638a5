namespace EaseTalk.AssistWindow.Widget
{
    public partial class RightPanel
    {
        /// <summary>
        /// Reloads the buyer's trades when the trade tab is the one shown. The trade tab (CtlTrades)
        /// is not in the build yet, so there is nothing shown to reload.
        /// </summary>
        public void UpdateTradeIfTradeTabIsSelected()
        {
        }
    }
}
