using System;
using ErenLib.Db.Sqlite;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        public static partial class Goods
        {
            /// <summary>Goods weights downloaded before this time are downloaded again (none by default).</summary>
            public static DateTime RefreshTime
            {
                get { return PersistentParams.GetParam("Params.Goods.RefreshTime", DateTime.MinValue); }
                set { PersistentParams.TrySaveParam("Params.Goods.RefreshTime", value); }
            }
        }
    }
}
