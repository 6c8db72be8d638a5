using ErenLib.Db.Sqlite;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        public static partial class Goods
        {
            /// <summary>Whether a goods' knowledge entries are listed by click count (per shop); off by default.</summary>
            public static bool GetOrderByClick(string nick)
            {
                return PersistentParams.GetParam2Key("Params.Goods.OrderByClick", nick, false);
            }
        }
    }
}
