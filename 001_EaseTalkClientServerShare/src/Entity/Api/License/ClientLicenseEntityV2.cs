/*
 * Same license fields as ClientLicenseEntity, but with no IsInfinite check, so HasOnlineLicense
 * ignores DayLeft: usable and not reduced, or HasQianYiLicense, is enough.
 */
using ErenLib;
using Newtonsoft.Json;

namespace EaseTalkClientServerShare.Entity.Api.License
{
    public class ClientLicenseEntityV2
    {
        public bool IsUseable;
        public LicenseDisableEnum DisableReason;
        public bool IsReduce;
        public double DayLeft;
        public bool HasQianYiLicense;
        public int MaxLoginCount;


        public ClientLicenseTypeEnum LicenseType;

        /// <summary>
        /// 是否具有在线授权
        /// </summary>
        public bool HasOnlineLicense { get { return (IsUseable && !IsReduce) || HasQianYiLicense; } }

        /// <summary>
        /// 是否对登陆账户数量作限制
        /// </summary>
        /// <returns></returns>
        public bool IsLimitLoginAccount()
        {
            // Same rule as ClientLicenseEntity: ZskfPersonal always limits, and other types limit
            // when MaxLoginCount is under 1000000.
            return this.LicenseType == ClientLicenseTypeEnum.ZskfPersonal || MaxLoginCount < 1000000;
        }

    }
}
