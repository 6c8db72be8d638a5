using System.Configuration;
using ErenLib.Db.Sqlite;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        /// <summary>The data-security report server (Tellevan), as a base URL without a trailing '/'.</summary>
        public static string TellevanServer { get; set; } = ConfigurationManager.AppSettings["TellevanServer"];

        /// <summary>Each main nick's TOP session key, kept across runs.</summary>
        public static class Top
        {
            public static string GetSsk(string mainNick)
            {
                return PersistentParams.GetParam2Key<string>("Params.Top.Ssk", mainNick);
            }

            public static void SetSsk(string mainNick, string ssk)
            {
                PersistentParams.TrySaveParam2Key("Params.Top.Ssk", mainNick, ssk);
            }
        }

        public static partial class Coupon
        {
            /// <summary>Records whether the seller refused the app its promotion (coupon) permission.</summary>
            public static void Setting_SetUnAuthorized(string mainNick, bool unAuthorized)
            {
                PersistentParams.TrySaveParam2Key("Params.Coupon.UnAuthorized", mainNick, unAuthorized);
            }
        }
    }
}
