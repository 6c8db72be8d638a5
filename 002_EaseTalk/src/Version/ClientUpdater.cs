using System.Text;
using EaseTalk.Common;
using EaseTalk.Net.Api;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using ErenLib.Extensions;

namespace EaseTalk.Version
{
    /// <summary>
    /// Asks the server (UpdateSoft) whether a newer client is out. Nothing is downloaded or
    /// installed here: the user is told the new version and where to get it.
    /// </summary>
    static class ClientUpdater
    {
        /// <summary>From the tray menu: the user hears the outcome whatever it is.</summary>
        public static void CheckUpdate()
        {
            Tell(UpdateSoftApi.Fetch(), true);
        }

        /// <summary>After a change that needs a newer client: the user hears the outcome whatever it is.</summary>
        public static void Check()
        {
            Tell(UpdateSoftApi.Fetch(), true);
        }

        /// <summary>The user hears of it only when a newer version is out.</summary>
        public static void MaybeUpdate()
        {
            Tell(UpdateSoftApi.Fetch(), false);
        }

        /// <summary>The server is asked on a worker thread; the answer is shown on the caller's thread.</summary>
        public static async void CheckNewVersionAsync()
        {
            var down = await TaskEx.Run(() => UpdateSoftApi.Fetch());
            Tell(down, true);
        }

        private static void Tell(DownloadEntity<UpdateDownloadEntity> down, bool tellNoUpdate)
        {
            if (!down.IsOk())
            {
                if (tellNoUpdate) MsgBox.Error("检查新版本失败：" + down.Error);
                return;
            }
            var tip = GetUpdateTip(down.Data, InstalledVersionManager.CurrentVersion);
            if (tip != null)
            {
                MsgBox.Show(tip, "发现新版本");
            }
            else if (tellNoUpdate)
            {
                MsgBox.Info("已是最新版本：" + ShareUtil.ConvertVersionToString(InstalledVersionManager.CurrentVersion));
            }
        }

        /// <summary>
        /// Null when the server has nothing newer than current. A client older than the patch's
        /// base version is sent to the full package instead of the patch.
        /// </summary>
        internal static string GetUpdateTip(UpdateDownloadEntity up, int current)
        {
            if (up == null || up.PatchVersion <= current) return null;
            var sb = new StringBuilder();
            sb.AppendLine(string.Format("发现新版本：{0}（当前版本：{1}）", ShareUtil.ConvertVersionToString(up.PatchVersion), ShareUtil.ConvertVersionToString(current)));
            if (!string.IsNullOrEmpty(up.Tip)) sb.AppendLine(up.Tip);
            if (current < up.MinBaseVersion)
            {
                sb.AppendLine("请下载完整安装包：" + up.BaseVersionDownloadUrl);
            }
            else
            {
                sb.AppendLine("请下载升级补丁：" + up.PatchUrl);
            }
            if (up.IsForceUpdate) sb.AppendLine("此版本必须立即更新");
            return sb.ToString();
        }
    }
}
