using EaseTalk.TopApi.Shop;
using EaseTalkClientServerShare;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        /// <summary>Whether the seller's shop is a Tmall shop (TOP user type), null when unknown.</summary>
        public static bool? IsTmallShop(string seller)
        {
            return UserSellerGet.IsTmall(TbNickHelper.GetMainPart(seller));
        }
    }
}
