using System.Collections.Generic;
using EaseTalkClientServerShare.Entity;
using ErenLib.FileSerializer;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>The names the knowledge exporters and importer call the advanced goods info by.</summary>
    partial class AdvanceGoodsInfoDownloader
    {
        /// <summary>The shop's advanced goods info as AdvanceGoodsInfoManager keeps it in its file (empty when there is none).</summary>
        public static Dictionary<long, GoodsInfoAdvance> GetFromFile(string mainNick)
        {
            return Serializer.DeserializeFromFile<Dictionary<long, GoodsInfoAdvance>>(AssistWindow.ImportantLocalFileConstHelper.AdvanceGoodsInfoStoreSO + mainNick, true) ?? new Dictionary<long, GoodsInfoAdvance>();
        }

        public static Dictionary<long, GoodsInfoAdvance> GetGoodsDictFromFile(string mainNick) => GetFromFile(mainNick);
    }
}
