using System.Collections.Generic;
using EaseTalk.Common;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>The names the knowledge importer calls the knowledge store by.</summary>
    partial class GoodsKnowledgeManager
    {
        public static string GetTableName(string mainNick) => GetDbPath(mainNick);

        public static List<GoodsKnowledgeEntity> GetDataByNumiidAndSpType(long numiid, string mainNick, bool isOrderByClick) => FindByNumIid(numiid, mainNick, isOrderByClick);

        /// <summary>The shop's knowledge entry with this id; null when there is none (or it is deleted).</summary>
        public static GoodsKnowledgeEntity GetDataByEntityID(string entityId, string mainNick) => DbHelper.FindFirstById<GoodsKnowledgeEntity>(entityId, GetDbPath(mainNick));

        public static List<GoodsKnowledgeEntity> GetKnowledgeList(long numiid, string targetCustomId, bool isOrderByClick) => FindByNumIid(numiid, targetCustomId, isOrderByClick);

        /// <summary>The db account a new knowledge entry of the seller goes to (the shop's main part; nothing to add beforehand).</summary>
        public static string GetOrAddDepartment(string seller) => GetDbPath(seller);
    }
}
