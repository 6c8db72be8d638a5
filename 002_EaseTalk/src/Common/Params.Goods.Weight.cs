using System;
using ErenLib.Db.Sqlite;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        public static partial class Goods
        {
            /// <summary>Goods weights downloaded before this time are downloaded again (none by default).</summary>
            public static DateTime RefreshTime => PersistentParams.GetParam("Params.Goods.RefreshTime", DateTime.MinValue);
        }
    }
}
