using ErenLib.Db.Sqlite;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        public static partial class Goods
        {
            /// <summary>Whether goods and knowledge put into the chat editor are added to what is there (stacked) instead of replacing it; off by default.</summary>
            public static bool IsStackContentInQnEditor
            {
                get => PersistentParams.GetParam("Params.Goods.IsStackContentInQnEditor", false);
                set => PersistentParams.TrySaveParam("Params.Goods.IsStackContentInQnEditor", value);
            }
        }
    }
}
