using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.Common;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    internal partial class KnowledgeExporterV2
    {
        /// <summary>Deletes every knowledge entry of the shop (flagged deleted, so the sync passes it on) and their local images.</summary>
        public static void DeleteAllGoodsKnowledgeAndImages(string mainNick)
        {
            var list = DbHelper.Select<GoodsKnowledgeEntity>(GoodsKnowledgeManager.GetDbPath(mainNick));
            foreach (var k in list)
            {
                GoodsKnowledgeImageHelper.DeleteImage(k.ImgFileName);
            }
            DbHelper.DeleteRecords(list);
        }
    }
}
