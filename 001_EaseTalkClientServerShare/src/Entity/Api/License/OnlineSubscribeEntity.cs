/*
 * Holds one online subscription's deadline, account cap, seller string and subscription type. It
 * answers whether the subscription has expired, whether logins are capped or exceeded, and how to
 * describe it. Days and expiry are measured against BatTime.Now, and the cap is compared with
 * ZskfLicenseEntity.AccountNumberInfinite.
 */
using System;
using ErenLib;
using ErenLib.Extensions;

namespace EaseTalkClientServerShare.Entity.Api.License {
    public class OnlineSubscribeEntity {
        /// <summary>
        /// With these defaults an unfilled entity reads as expired, as capped, and as exceeded for
        /// any login count of zero or more, since 0 &gt; -1.
        /// </summary>
        public DateTime Deadline = DateTime.MinValue;
        public int MaxAccount = -1;

        //格式为author#type#account
        //其中account为订阅的淘宝账户，但为了消除*号，取了明文otherid而非crypto_otherid
        public string Seller = "";

        //订阅类型
        public SubscribeType SType = SubscribeType.Unknown;

        /// <summary>
        /// Keeps fractional days, so a deadline 12 hours ahead gives 0.5, and IsExpired turns true
        /// only once the deadline has passed.
        /// </summary>
        public double DayLeft() {
            return (Deadline - BatTime.Now).TotalDays;
        }


        public bool IsExpired() {
            return DayLeft() < 0;
        }

        public bool IsLimitLoginAccount() {
            return MaxAccount < ZskfLicenseEntity.AccountNumberInfinite;
        }

        public bool IsLoginAccountExceed(int loginCount) {
            return loginCount > MaxAccount;
        }

        public string GetLicenseDesc() {
            switch (SType) {
                case SubscribeType.Unknown:
                    break;
                case SubscribeType.NAccount:
                    // Only the caps 1, 4, 9 and the unlimited bound get names; any other cap falls
                    // through to the serialized unknown text.
                    switch (MaxAccount) {
                        case 1:
                            return "单账号";
                        case 4:
                            return "三账号";
                        case 9:
                            return "九账号";
                        case ZskfLicenseEntity.AccountNumberInfinite:
                            return "不限子账号";
                        default:
                            return "未知:" + ErenLib.Util.SerializeWithTypeName(this);
                    }
                case SubscribeType.QianYI:
                    return "迁移";
                case SubscribeType.WholeShop:
                    return "不限子账号";
            }
            return "未知:" + ErenLib.Util.SerializeWithTypeName(this);
        }
    }
}
