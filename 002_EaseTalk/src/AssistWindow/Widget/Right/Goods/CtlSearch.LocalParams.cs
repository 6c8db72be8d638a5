using System.Windows.Controls;
using ErenLib.Db.Sqlite;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    /// <summary>
    /// The search box of the goods tab. Only its stored settings are here; the control itself
    /// (CtlSearch.xaml, named by CtlGoods.xaml) is not in the repository.
    /// </summary>
    public partial class CtlSearch : UserControl
    {
        /// <summary>
        /// 本地化的参数集
        /// </summary>
        public static class LocalParams
        {
            private const string GoodsSearchArroundAllEntryParamName = "ctlSearchGoodsSearchArroundAllEntry";

            /// <summary>Whether a knowledge search shows entries of equal title and content once (per shop); off by default.</summary>
            public static bool IsGoodsSearchArroundAllEntry(string nick)
            {
                return PersistentParams.GetParam2Key(GoodsSearchArroundAllEntryParamName, nick, false);
            }
        }
    }
}
