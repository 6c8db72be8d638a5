using System;
using System.IO;
using System.Linq;
using System.Reflection;
using EaseTalk.AssistWindow.NotifyIcon.MenuCreator;
using EaseTalk.AssistWindow.NotifyIcon.WorkMode;
using EaseTalk.Version;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Api.License;
using ErenLib.Db.Sqlite;
using ErenLib.Extensions;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// Start-up and tray jobs that touch no WPF type: the user-data reset marker, the tray's
    /// re-download limit, the licence text and the update tip.
    /// </summary>
    public class StartTests
    {
        private static object CallPrivate(Type type, string name, params object[] args)
        {
            return type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void ResetMarkerRenamesUserDataToBackupsOnce()
        {
            var marker = PathEx.GetFileNameUnderExeDir("reset_userdata.txt");
            var usr0 = PathEx.DataDir + "usrData.txt";
            foreach (var old in Directory.GetFiles(PathEx.DataDir, "usrData_*.txt")) File.Delete(old);
            File.WriteAllText(usr0, "data");
            File.WriteAllText(marker, "");

            var tip = (string)CallPrivate(typeof(AppLife), "ResetUserData");

            Assert.False(File.Exists(marker));
            Assert.False(File.Exists(usr0));
            var backup = Directory.GetFiles(PathEx.DataDir, "usrData_*.txt").Single();
            Assert.Equal("data", File.ReadAllText(backup));
            Assert.Contains(Path.GetFileName(backup), tip);

            // Without the marker the data stays as it is.
            File.WriteAllText(usr0, "new");
            Assert.Null(CallPrivate(typeof(AppLife), "ResetUserData"));
            Assert.Equal("new", File.ReadAllText(usr0));
        }

        [Fact]
        public void ReDownloadIsLimitedToFortyClicksADay()
        {
            var today = DateTime.Now.Date;
            var stored = Enumerable.Repeat(today, 39).Concat(Enumerable.Repeat(today.AddDays(-1), 3)).ToArray();
            PersistentParams.TrySaveParam("arrysayTime", stored);

            // The 40th click of the day passes and is stored; the days before are dropped.
            Assert.True((bool)CallPrivate(typeof(HelpMenuCreator), "IsCanReSyn"));
            var saved = PersistentParams.GetParam<DateTime[]>("arrysayTime");
            Assert.Equal(40, saved.Length);
            Assert.All(saved, d => Assert.Equal(today, d));

            Assert.False((bool)CallPrivate(typeof(HelpMenuCreator), "IsCanReSyn"));
        }

        [Fact]
        public void LicenceTextNamesEachShopsLicencesAndTheFailure()
        {
            var failed = new DownloadEntity<GetLicenseApiDownEnt> { Error = "refused" };
            Assert.Contains("refused", LicenseHelper.GetLicenseInfomationStr(failed));

            var shop = new GetLicenseApiDownEnt.OneShopLicense
            {
                TbMainAccount = "shopA",
                ZskfShopLicense = new ZskfLicenseEntity { LType = ZskfLicenseTypeEnum.Evaluate, Expire = DateTime.Now.AddDays(-1) }
            };
            shop.ZskfPersonalLicenses.Add(new GetLicenseApiDownEnt.ZskfPersonalLicense { TbAccount = "shopA:sub" });
            var text = LicenseHelper.GetLicenseInfomationStr(new DownloadEntity<GetLicenseApiDownEnt>
            {
                Data = new GetLicenseApiDownEnt { Licenses = new[] { shop } }
            });

            Assert.Contains("主账号：shopA", text);
            Assert.Contains("在线授权：没有", text);
            Assert.Contains("试用许可", text);
            Assert.Contains("已过期", text);
            Assert.Contains("shopA:sub，没有", text);
        }

        [Fact]
        public void UpdateTipPointsAtThePatchOrTheFullPackage()
        {
            var up = new UpdateDownloadEntity { PatchVersion = 90600, PatchUrl = "patch-url", MinBaseVersion = 90500, BaseVersionDownloadUrl = "base-url" };

            Assert.Contains("patch-url", ClientUpdater.GetUpdateTip(up, 90503));
            Assert.Contains("base-url", ClientUpdater.GetUpdateTip(up, 90400));
            Assert.Null(ClientUpdater.GetUpdateTip(up, 90600));
        }
    }
}
