/*
 * Response listing license data by shop. Each OneShopLicense groups one TbMainAccount's online
 * subscription, its shop-level Zskf license and any number of per-account Zskf personal licenses.
 */
using System.Collections.Generic;
using ErenLib;
using Newtonsoft.Json;

namespace EaseTalkClientServerShare.Entity.Api.License
{
    public class GetLicenseApiDownEnt
    {
        public OneShopLicense[] Licenses;


        public GetLicenseApiDownEnt()
        {
        }

        /// <summary>
        /// 一个店铺下有关授权的所有信息
        /// </summary>
        public class OneShopLicense
        {
            public string TbMainAccount;
            public OnlineSubscribeEntity OnlineLicense;
            public ZskfLicenseEntity ZskfShopLicense;
            /// <summary>
            /// Starts as an empty list, so a freshly constructed instance can take Add calls
            /// without a null check.
            /// </summary>
            public List<ZskfPersonalLicense> ZskfPersonalLicenses = new List<ZskfPersonalLicense>();
        }

        /// <summary>
        /// 智能客服个人授权
        /// </summary>
        public class ZskfPersonalLicense
        {
            public string TbAccount;
            public ZskfLicenseEntity ZskfLicense;
        }

        public object Other;

    }
}
