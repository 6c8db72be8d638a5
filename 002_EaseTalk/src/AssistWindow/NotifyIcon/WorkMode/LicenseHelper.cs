using System.Text;
using EaseTalk.Net.Api;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Api.License;
using ErenLib;
using ErenLib.Extensions;

namespace EaseTalk.AssistWindow.NotifyIcon.WorkMode
{
    /// <summary>
    /// Licences as the server hands them out: the text of the tray's licence check, and whether a
    /// seller may work in the assist mode.
    /// </summary>
    static class LicenseHelper
    {
        /// <summary>
        /// One block per shop: its online subscription, its shop licence and the personal licences
        /// of its sub-accounts, each with what is left of it.
        /// </summary>
        public static string GetLicenseInfomationStr(DownloadEntity<GetLicenseApiDownEnt> res)
        {
            if (!res.IsOk())
            {
                return "获取授权信息失败：" + res.Error;
            }
            if (res.Data?.Licenses == null || res.Data.Licenses.Length == 0)
            {
                return "没有授权信息";
            }
            var sb = new StringBuilder();
            foreach (var shop in res.Data.Licenses)
            {
                sb.AppendLine("主账号：" + shop.TbMainAccount);
                sb.AppendLine("在线授权：" + GetOnlineLicenseStr(shop.OnlineLicense));
                sb.AppendLine("店铺授权：" + GetZskfLicenseStr(shop.ZskfShopLicense));
                foreach (var personal in shop.ZskfPersonalLicenses.xSafeForEach())
                {
                    sb.AppendLine("子账号授权：" + personal.TbAccount + "，" + GetZskfLicenseStr(personal.ZskfLicense));
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        private static string GetOnlineLicenseStr(OnlineSubscribeEntity lic)
        {
            if (lic == null) return "没有";
            return lic.GetLicenseDesc() + "，到期时间=" + lic.Deadline.ToString("yyyy-MM-dd HH:mm") + (lic.IsExpired() ? "，已过期" : "");
        }

        private static string GetZskfLicenseStr(ZskfLicenseEntity lic)
        {
            if (lic == null) return "没有";
            return lic.GetLicenseDesc() + (lic.IsExpired() ? "，已过期" : "");
        }

        /// <summary>
        /// Whether the server grants the seller a usable licence for the assist work mode. A
        /// failed call counts as no.
        /// </summary>
        public static bool HasWorkMode(string seller)
        {
            var down = WorkModeApi.WorkModeWatch(seller, WorkModeEnum.Assist);
            return down?.License != null && down.License.IsUseable;
        }
    }
}
