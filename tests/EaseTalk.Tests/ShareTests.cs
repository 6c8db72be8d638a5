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
    }
}
