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

        /// <summary>Switches the sync off while the knowledge importer writes the shop's data (SetUserEnabled).</summary>
        public static void SetEnable(bool enabled) => SetUserEnabled(enabled);

        /// <summary>After an import: switches the sync on again and sends what was written in the background.</summary>
        public static void PostOpEvent()
        {
            SetUserEnabled(true);
            Start(true);
        }
    }
}
