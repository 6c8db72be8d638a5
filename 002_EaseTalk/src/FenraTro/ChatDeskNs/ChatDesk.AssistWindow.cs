using EaseTalk.AssistWindow;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    public partial class ChatDesk
    {
        /// <summary>The open assist window working for this desk; null when none is open.</summary>
        public WndAssist AssistWindow => WndAssist.GetBySeller(Seller);
    }
}
