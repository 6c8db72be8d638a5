namespace EaseTalk.Common
{
    public static partial class QnHelper
    {
        public static partial class Auth
        {
            /// <summary>The seller may send to (or ban coupons for) the target ("shop": his own shop).</summary>
            public static bool CanSend(string seller, string target) => IfHasPermit(seller);

            /// <summary>
            /// The nick's edition lifts the shop's coupon amount limit. The edition is sold by the
            /// billing service, which is not here, so this stand-in answers unpaid.
            /// </summary>
            public static bool HasPaidEdition(string nick, string feature) => false;

            public static bool MPFFKJOBKLJJMDBCGGAFCFNGIBDDDLALPAKF(string nick, string feature) => HasPaidEdition(nick, feature);
        }
    }
}
