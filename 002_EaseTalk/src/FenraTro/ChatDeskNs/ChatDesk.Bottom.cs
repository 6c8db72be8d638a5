using EaseTalkClientServerShare;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    public partial class ChatDesk
    {
        /// <summary>The current buyer's main nick ("shop" of "shop:agent"); null when no buyer is read.</summary>
        public string BuyerMainNick => TbNickHelper.GetMainPart(Buyer);

        /// <summary>
        /// The desk's window is in the chat client's reduced layout. The client's layout is the
        /// host's part, which is not rebuilt here, so it never is.
        /// </summary>
        public bool IsReduce => false;
    }
}
