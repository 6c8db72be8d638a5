namespace EaseTalk.Common
{
    public static partial class Params
    {
        /// <summary>The names CouponManager calls the coupon settings by.</summary>
        public static partial class Coupon
        {
            public static bool CCHINMCKJOLDGFLMALBCHDJJHAGCDMJDJIFI(string seller) => IsHide(seller);

            public static bool KFPEOKOLMAFEEMBALNIDNDGCDJOLCNEFPCML(string mainNick, long activityId) => IsActivityBanned(mainNick, activityId);

            public static bool FIIEANKPKACDBKPGLJFLNFDHIDEOLIOPJJDL(string seller, long amount) => IsAmountUsable(seller, amount);

            public static long MFMOHJOBABNFCPNDIAAONBELHNLKLPDJGDDI(string mainNick) => GetSellerMaxCountProhibit(mainNick);

            public static bool MENALPOPHIGLMGEIHFOALOINFMADKKIIFCPA(string mainNick) => Setting_IsAuthorized(mainNick);
        }
    }
}
