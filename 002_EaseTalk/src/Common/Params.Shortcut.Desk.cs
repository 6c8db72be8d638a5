using ErenLib.Db.Sqlite;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        public static partial class Shortcut
        {
            /// <summary>Whose shortcut library the reply editor's commands search.</summary>
            public enum ShowType
            {
                /// <summary>The seller's own library first, then the shop's.</summary>
                All,
                SelfOnly,
                ShopOnly
            }

            /// <summary>The seller's choice of shortcut library, kept as a synced option; both by default.</summary>
            public static ShowType GetShowType(string seller)
            {
                return SynableOption.GetF("Params.Shortcut.ShowType", seller, ShowType.All);
            }

            /// <summary>
            /// Records that importing the locked pack whose file name carries md5InPartFn left the
            /// local set hashing as md5Local, so the pair counts as the same set from then on.
            /// </summary>
            public static void SetO2OShortcutPatchFnMD5Static(string md5InPartFn, string md5Local)
            {
                PersistentParams.TrySaveParam2Key("Params.Shortcut.O2OShortcutPatchFnMD5", md5InPartFn, md5Local);
            }

            /// <summary>The pair was recorded by SetO2OShortcutPatchFnMD5Static: the local set is the locked one.</summary>
            public static bool MD5CmpInLockO2OShortcutStaticStr(string md5InPartFn, string md5Local)
            {
                return PersistentParams.GetParam2Key<string>("Params.Shortcut.O2OShortcutPatchFnMD5", md5InPartFn, null) == md5Local;
            }
        }
    }
}
