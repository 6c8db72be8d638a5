using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using ErenLib.Db.Sqlite;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        public static partial class Goods
        {
            /// <summary>Goods found by the bottom panel's goods search are shown in the right panel too; off by default.</summary>
            public static bool ShowGoodsAtRightPanelAfterSearchLink
            {
                get { return PersistentParams.GetParam("Params.Goods.ShowGoodsAtRightPanelAfterSearchLink", false); }
                set { PersistentParams.TrySaveParam("Params.Goods.ShowGoodsAtRightPanelAfterSearchLink", value); }
            }

            /// <summary>The nick is no real shop's: the sample seller the test mode (TestSeller) reads chats under.</summary>
            public static bool NickIsFictitious(string nick)
            {
                return nick == "示例卖家";
            }

            /// <summary>
            /// Makes sure the shop's goods table is in memory after a download: read back from the
            /// saved goods when it is not (a download that succeeded has already filled it).
            /// </summary>
            public static void CreateTable(string mainNick)
            {
                BasicGoodsInfoManager.UseAllGoodsInfoSync(mainNick, false);
            }
        }
    }
}
