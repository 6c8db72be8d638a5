using EaseTalk.AssistWindow.Widget.Right.Order;

namespace EaseTalk.AssistWindow.Widget
{
    public partial class RightPanel
    {
        /// <summary>The order tab ("订单"): the buyer's trades. Made with the assist window: new CtlTrades(wnd).</summary>
        internal CtlTrades ctlTrades;

        /// <summary>
        /// Reloads the buyer's trades (from the cache, with the trades just changed downloaded
        /// anew) when the trade tab is the one shown.
        /// </summary>
        public void UpdateTradeIfTradeTabIsSelected()
        {
            if (ctlTrades != null && ctlTrades.IsTabSelected)
            {
                ctlTrades.ForceReload();
            }
        }
    }
}
