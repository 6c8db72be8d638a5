using System.Collections.Generic;
using ErenLib.Db.Sqlite;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        public static partial class Coupon
        {
            /// <summary>Whether the shop has ordered the promotion (coupon) service, read off the TOP answer.</summary>
            public enum OrderState
            {
                Ordered,
                NotOrder
            }

            /// <summary>Coupons are hidden from the seller's buyers (set when the seller hides or bans one).</summary>
            public static void Hide(string seller, bool hide)
            {
                PersistentParams.TrySaveParam2Key("Params.Coupon.Hide", seller, hide);
            }

            public static bool IsHide(string seller)
            {
                return PersistentParams.GetParam2Key("Params.Coupon.Hide", seller, false);
            }

            /// <summary>Bans (or lifts the ban on) one coupon activity for the shop.</summary>
            public static void BanActivity(string mainNick, long activityId, bool ban)
            {
                var banned = GetBannedActivities(mainNick);
                if (ban) banned.Add(activityId); else banned.Remove(activityId);
                PersistentParams.TrySaveParam2Key("Params.Coupon.BannedActivities", mainNick, banned);
            }

            public static bool IsActivityBanned(string mainNick, long activityId)
            {
                return GetBannedActivities(mainNick).Contains(activityId);
            }

            private static HashSet<long> GetBannedActivities(string mainNick)
            {
                return PersistentParams.GetParam2Key<HashSet<long>>("Params.Coupon.BannedActivities", mainNick) ?? new HashSet<long>();
            }

            /// <summary>The shop was not marked as having refused the promotion permission (see Setting_SetUnAuthorized).</summary>
            public static bool Setting_IsAuthorized(string mainNick)
            {
                return !PersistentParams.GetParam2Key("Params.Coupon.UnAuthorized", mainNick, false);
            }

            /// <summary>An amount (in yuan) the seller may offer: one the shop has not barred.</summary>
            public static bool IsAmountUsable(string seller, long amount)
            {
                var barred = PersistentParams.GetParam2Key<HashSet<long>>("Params.Coupon.BarredAmounts", seller);
                return barred == null || !barred.Contains(amount);
            }
        }
    }
}
