using System.Windows.Controls;

namespace EaseTalk.AssistWindow.Widget
{
    /// <summary>
    /// Stand-in for the assist window's bottom panel (its answer list and tip line are not in the
    /// build yet): the members the key wizard calls. The tip line they show is not built, so
    /// nothing shows.
    /// </summary>
    public partial class BottomPanel : UserControl
    {
        /// <summary>After the key wizard closed with a valid key: the seller's tip, once, a little later.</summary>
        public static void BeantyTip_DelayShowOnceByNick(string nick)
        {
        }

        /// <summary>After the key wizard closed without a valid key.</summary>
        public static void BeantyTip_DelayShowOnceByNick_OnClose(string nick)
        {
        }
    }
}
