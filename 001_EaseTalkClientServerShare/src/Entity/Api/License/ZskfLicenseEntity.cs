/*
 * Stores an installation license per session account and maps it to a table through ServiceStack
 * attributes. It answers expiry, days left, whether the edition is reduced, login caps, and a
 * readable description. Days and expiry are measured against BatTime.Now, and the login cap
 * compares AccountNumber with AccountNumberInfinite.
 */
using System;
using ErenLib;
using ErenLib.Extensions;
using ServiceStack.DataAnnotations;

namespace EaseTalkClientServerShare.Entity.Api.License {
    public class ZskfLicenseEntity {
        //无限账号的下界
        public const int AccountNumberInfinite = 1000000;

        //会话账号
        [Alias("Id")]
        [CustomField("char(50)")]
        public string WwMainAccount { get; set; }

        //许可证类型
        [CustomField("char(20)")]
        public ZskfLicenseTypeEnum LType { get; set; }

        //失效日期
        public DateTime Expire { get; set; }

        public double DayLeft() {
            // TimeSpan.Days truncates toward zero, so 2.9 days left gives 2 and 12 hours past
            // expiry still gives 0; the "0.0" formats below therefore always print a whole number.
            return (Expire - BatTime.Now).Days;
        }

        public string GetLicenseDesc() {
            // Only Days4One, Days4Shop, Evaluate, NAccount and ReduceDays4One show remaining days,
            // and NAccount also shows AccountNumber.
            switch (LType) {
                case ZskfLicenseTypeEnum.Crown3:
                    return "三冠许可";
                case ZskfLicenseTypeEnum.Days4One:
                    return "单账号按天许可，剩余天数=" + DayLeft().ToString("0.0");
                case ZskfLicenseTypeEnum.Days4Shop:
                    return "全店通用按天许可，剩余天数=" + DayLeft().ToString("0.0");
                case ZskfLicenseTypeEnum.Diamond3:
                    return "三钻许可";
                case ZskfLicenseTypeEnum.Evaluate:
                    return "试用许可，剩余天数=" + DayLeft().ToString("0.0");
                case ZskfLicenseTypeEnum.Infinite:
                    return "无限许可";
                case ZskfLicenseTypeEnum.NAccount:
                    return "限制账号数许可，剩余天数=" + DayLeft().ToString("0.0") + "，账号数=" + AccountNumber;
                case ZskfLicenseTypeEnum.ReduceCrown3:
                    return "精简三冠许可";
                case ZskfLicenseTypeEnum.ReduceDays4One:
                    return "精简单账号按天许可，剩余天数=" + DayLeft().ToString("0.0");
                case ZskfLicenseTypeEnum.ReduceDiamond3:
                    return "精简三钻许可";
                case ZskfLicenseTypeEnum.ReduceInfinite:
                    return "精简无限许可";
                case ZskfLicenseTypeEnum.None:
                    return "没有";
                default:
                    return "未知:" + ErenLib.Util.SerializeWithTypeName(this);
            }
        }

        /// <summary>
        ///     在<see cref="ZskfLicenseTypeEnum.NAccount" />版本中，这个数值决定了能够运行的子账号个数。
        /// </summary>
        public int AccountNumber { get; set; }

        /// <summary>
        ///     判断许可证是精简版胡还是完整版
        /// </summary>
        /// <returns>如果许可证是精简版返回True，否则返回False</returns>
        public bool IsReduce() {
            // Exactly the four Reduce members count as reduced; a new reduced type must be added
            // here as well as to the enum.
            return LType == ZskfLicenseTypeEnum.ReduceCrown3
                   || LType == ZskfLicenseTypeEnum.ReduceDays4One
                   || LType == ZskfLicenseTypeEnum.ReduceDiamond3
                   || LType == ZskfLicenseTypeEnum.ReduceInfinite;
        }

        /// <summary>
        ///     判断安装许可证是否已经到期，如果希望判断剩余天数，请使用<see cref="DayLeft" />
        /// </summary>
        /// <returns>如果获取当前时间晚于许可到期时间，则为True，否则为False</returns>
        public bool IsExpired() {
            // The test is strictly later than Expire, so at the exact expiry instant the license
            // is still valid; unlike DayLeft it also sees partial days.
            return BatTime.Now > Expire;
        }

        public bool IsLimitLoginAccount() {
            return AccountNumber < AccountNumberInfinite;
        }

        public bool IsLoginAccountExceed(int loginCount) {
            // Strict comparison: a login count equal to AccountNumber is allowed, and one more
            // exceeds it.
            return loginCount > AccountNumber;
        }
    }
}
