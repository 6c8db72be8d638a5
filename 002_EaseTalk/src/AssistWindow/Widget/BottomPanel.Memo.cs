using EaseTalk.AssistWindow.Widget.Bottom;

namespace EaseTalk.AssistWindow.Widget
{
    public partial class BottomPanel
    {
        /// <summary>The buyer's trade memo (备注) above and the seller's own note about the buyer below.</summary>
        internal CtlTradeAndBuyerMemo ctlTradeAndBuyerMemo = new CtlTradeAndBuyerMemo();
    }
}
