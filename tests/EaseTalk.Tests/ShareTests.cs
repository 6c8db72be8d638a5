using System;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.ShortcutLockShare;
using EaseTalkClientServerShare.Entity.Api.License;
using Xunit;

namespace EaseTalk.Tests
{
    public class ShareTests
    {
        [Fact]
        public void VersionStringRoundTripsAndRejectsBadForms()
        {
            Assert.Equal("v9.5.3", ShareUtil.ConvertVersionToString(90503));
            Assert.Equal(90503, ShareUtil.ConvertStringToVersion(" V9.5.3 "));
            Assert.ThrowsAny<Exception>(() => ShareUtil.ConvertStringToVersion("9.5.3"));
            Assert.ThrowsAny<Exception>(() => ShareUtil.ConvertStringToVersion("v9.5"));
        }

        [Fact]
        public void LockPartNamesCarryTheirMd5AndShowString()
        {
            var t = new DateTime(2021, 3, 4, 5, 6, 7);
            var fn = PartFnHelper.CreatePartFn("shop:ann", t, 137, "ee885f1c");
            Assert.Equal("ee885f1c", PartFnHelper.ParseMD5(fn));
            Assert.Equal("", PartFnHelper.ParseMD5(null));
            Assert.Contains("【shop_ann】", PartFnHelper.CreateShowString(fn, "main", out var created));
            Assert.Equal(t, created);
            // the older form joins what stands before the time to the seller's main nick
            Assert.StartsWith("【dorvolor:1】", PartFnHelper.Test());

            var back = ServerShortcutBackFn.GetPartFn(t, 12, "abc");
            Assert.Equal("abc", ServerShortcutBackFn.ParseMd5FromPartFn(back + ".zip"));
            Assert.Null(ServerShortcutBackFn.ParseMd5FromPartFn("no-separator.zip"));

            var p = FileDownloaderFnHelper.ParsePartFnParam(FileDownloaderFnHelper.CreatePartFnParam("s", "part.zip", null, "pub"));
            Assert.Equal(("s", "part.zip", (bool?)null, "pub"), (p.Seller, p.ServerPartFn, p.IsLocked, (string)p.Tag));
        }

        [Fact]
        public void LicencesExpireAndCountAccounts()
        {
            var zskf = new ZskfLicenseEntity { LType = ZskfLicenseTypeEnum.NAccount, Expire = DateTime.Now.AddDays(-0.5), AccountNumber = 3 };
            Assert.True(zskf.IsExpired());
            Assert.Equal(0, zskf.DayLeft());
            Assert.False(zskf.IsLoginAccountExceed(3));
            Assert.True(zskf.IsLoginAccountExceed(4));
            Assert.True(zskf.IsLimitLoginAccount());
            Assert.False(zskf.IsReduce());
            Assert.True(new ZskfLicenseEntity { LType = ZskfLicenseTypeEnum.ReduceDays4One }.IsReduce());

            var online = new OnlineSubscribeEntity();
            Assert.True(online.IsExpired());
            Assert.True(online.IsLoginAccountExceed(0));
            online = new OnlineSubscribeEntity { Deadline = DateTime.Now.AddDays(2), MaxAccount = 4, SType = SubscribeType.NAccount };
            Assert.False(online.IsExpired());
            Assert.Equal("三账号", online.GetLicenseDesc());

            var client = new ClientLicenseEntity { IsUseable = true, DayLeft = 30, MaxLoginCount = 1000000 };
            Assert.True(client.HasOnlineLicense);
            Assert.False(client.IsLimitLoginAccount());
            client.DayLeft = 20000;
            Assert.False(client.HasOnlineLicense);
            client.IsUseable = false;
            client.HasQianYiLicense = true;
            Assert.True(client.HasOnlineLicense);
        }
    }
}
