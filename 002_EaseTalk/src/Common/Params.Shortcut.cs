using ErenLib.Db.Sqlite;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        /// <summary>Shortcut settings kept across runs.</summary>
        public static partial class Shortcut
        {
            /// <summary>Stores the newest change tick the seller's last shortcut backup covered.</summary>
            public static void SetBackupTick(string seller, long tick)
            {
                PersistentParams.TrySaveParam2Key("Params.Shortcut.BackupTick", seller, tick);
            }

            /// <summary>The newest change tick the seller's last shortcut backup covered; 0 before the first.</summary>
            public static long GetBackupTick(string seller)
            {
                return PersistentParams.GetParam2Key<long>("Params.Shortcut.BackupTick", seller, 0);
            }
        }
    }
}
