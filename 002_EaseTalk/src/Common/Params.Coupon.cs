namespace EaseTalk.Common
{
    public static partial class Params
    {
        public static partial class Coupon
        {
            /// <summary>The coupon limit of the shop, kept under its main nick (0 to 1000, by default 50).</summary>
            public static int GetSellerMaxCountProhibit(string mainNick)
            {
                return SynableOption.GetF("Params.Coupon.SellerMaxCountProhibit", mainNick, 50);
            }

            public static void SetSellerMaxCountProhibit(string mainNick, int count)
            {
                SynableOption.SetOption("Params.Coupon.SellerMaxCountProhibit", mainNick, count);
            }
        }
    }
}
