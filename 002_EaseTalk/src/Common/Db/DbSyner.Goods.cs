using ErenLib;

namespace EaseTalk.Common.Db
{
    public static partial class DbSyner
    {
        /// <summary>Syncs now and waits; asserts (throws) when the sync fails.</summary>
        public static void VerifyIsOkAssertWhenNot(bool needCheck)
        {
            Util.Assert(Sync(needCheck), "数据同步失败");
        }

        public static void EMMDKBIIOMPDGJBIIBKHAGCOFPHACDMMJJPG(bool needCheck) => VerifyIsOkAssertWhenNot(needCheck);

        /// <summary>Sends the records added here to the server in the background.</summary>
        public static void AEMDDKGJCCJAOBDMHHFLAGGPAGLNALDOKNFA() => Start(true);
    }
}
