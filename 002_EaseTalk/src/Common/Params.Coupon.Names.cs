namespace EaseTalk.Common
{
    public static partial class Params
    {
        /// <summary>The names CouponManager calls the coupon settings by.</summary>
        public static partial class Coupon
        {
            public static bool MENALPOPHIGLMGEIHFOALOINFMADKKIIFCPA(string mainNick) => Setting_IsAuthorized(mainNick);
        }
    }
}
