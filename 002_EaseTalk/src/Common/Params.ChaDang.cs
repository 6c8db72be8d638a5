using ErenLib.Db.Sqlite;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        /// <summary>Order lookup (查单): one setting for every seller.</summary>
        public static class ChaDang
        {
            /// <summary>Orders are looked up in the Qianniu workbench (else in the program's own list).</summary>
            public static bool UseQnWorkbench
            {
                get { return PersistentParams.GetParam("Params.ChaDang.UseQnWorkbench", true); }
                set { PersistentParams.TrySaveParam("Params.ChaDang.UseQnWorkbench", value); }
            }
        }
    }
}
