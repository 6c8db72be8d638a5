using ErenLib.Wpf.Extensions;

namespace EaseTalk.AssistWindow.Widget.Right.Order
{
    public partial class CtlTrades
    {
        /// <summary>Takes the trade off the list shown (after it was closed); the catalogs are rebuilt at the next load.</summary>
        internal void DelItemByTid(long tid)
        {
            DispatcherEx.xInvoke(() =>
            {
                foreach (CtlOneTrade x in lboxTrades.Items)
                {
                    if (x.chkBatch.Tag is long t && t == tid)
                    {
                        lboxTrades.Items.Remove(x);
                        break;
                    }
                }
            });
        }
    }
}
