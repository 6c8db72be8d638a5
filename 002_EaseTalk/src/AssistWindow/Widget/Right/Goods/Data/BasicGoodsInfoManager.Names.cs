using System;
using System.Collections.Generic;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>The names other goods code calls the goods table by.</summary>
    partial class BasicGoodsInfoManager
    {
        public static GoodsInfoBasic GetBasicGoodInfo(long numiid, string mainNick) => UseGoodsInfoByNumiidFromLocal(numiid, mainNick);

        public static List<GoodsInfoBasic> Download(string mainNick, bool forcedown) => UseAllGoodsInfoSync(mainNick, forcedown);

        public static List<GoodsInfoBasic> GetDataByTitle(string mainNick, bool forcedown) => UseAllGoodsInfoSync(mainNick, forcedown);

        /// <summary>Whether the item is one of the shop's goods (the goods table is downloaded first when there is none).</summary>
        public static bool CheckNumiidIsRealityForUpdateFromWebPage(string mainNick, long numIid) => UseGoodsInfoByNumiidFromLocal(numIid, mainNick) != null;

        public static GoodsInfoBasic GetBasicGoodsInfo(long numiid, string mainNick) => UseGoodsInfoByNumiidFromLocal(numiid, mainNick);
    }
}
