using EaseTalkClientServerShare;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    public partial class ChatDesk
    {
        /// <summary>The shop's main nick: the seller nick without its sub-account part.</summary>
        public string SellerMainNick => TbNickHelper.GetMainPart(Seller);
    }
}
