/*
 * Queries goods knowledge entries stored through DbHelper, each customer's store being found by
 * reducing the customer name with TbNickHelper.GetMainPart. Lookups by item id can be ordered by
 * click count and then by newest modification. Keyword search keeps entries whose title or content
 * contains every space-separated token, ranks them by how early a token appears in the title, and
 * can then drop entries with the same trimmed title and content. A separate pass walks all stored
 * entries and asks GoodsKnowledgeImageHelper to upload any referenced image the server lacks.
 */
using System;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Common;
using System.Collections.Generic;
using System.Linq;
using EaseTalkClientServerShare;
using ErenLib.Extensions;
using ErenLib;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>
    /// 用来组织商品知识列表
    /// </summary>
    partial class GoodsKnowledgeManager
    {
        #region 高层次，带过滤条件的查询
        /// <summary>
        /// 只取一个商品的条目
        /// </summary>
        public static List<GoodsKnowledgeEntity> FindByNumIid(long numiid, string targetCustomId,bool isOrderByClick=false)
        {
            // A null from DbHelper.Select becomes an empty list, so this method never returns
            // null.
            List<GoodsKnowledgeEntity> result =
            DbHelper.Select<GoodsKnowledgeEntity>(GetDbPath(targetCustomId), p => p.NumIid == numiid)
            ?? new List<GoodsKnowledgeEntity>();

            //返回的数据，按照使用频率排序，高使用频率的排在前面
            if (isOrderByClick)
            {
                // Read once before sorting, not inside the comparer, so the setting is fetched a
                // single time per call.
                bool orderByClick = Params.Goods.GetOrderByClick(targetCustomId);
                result.Sort((a, b) =>
                {
                    int ret = 0;
                    if (orderByClick)
                    {
                        // Passing b before a reverses the comparison, matching the newest-first
                        // order used for ModifyTick below.
                        ret = KnowledgeItemClickCountHelper.CompareKnowledgeClickCount(b.EntityId, a.EntityId);
                    }

                    // Ties on click count, or every pair when click ordering is off, fall back to
                    // the larger ModifyTick first.
                    if (ret == 0)
                    {
                        ret = b.ModifyTick.CompareTo(a.ModifyTick);
                    }
                    return ret;
                });
            }
            return result;
        }
        /// <summary>
        /// 只取一个客户的商品知识
        /// </summary>
        public static List<GoodsKnowledgeEntity> FindByTargetCustomerId(string targetCustomId)
        {
            return
                DbHelper.Select<GoodsKnowledgeEntity>(GetDbPath(targetCustomId))
                ?? new List<GoodsKnowledgeEntity>();
        }

        /// <summary>
        /// 主要是用于上传上一次会话的商品知识中，包含的远外没有的图片
        /// 因为放在本地上传的时候是同步方法，比较占用时间，新开了线程来后台上传。
        /// </summary>
        public static void UploadImageIfServerHaveNot()
        {
            try
            {
                // The foreach casts each element to GoodsKnowledgeEntity. A failed cast or a
                // failed upload ends the whole pass, and the catch below only logs it.
                List<EaseTalkEntityBase> list = DbHelper.Select<GoodsKnowledgeEntity>(false);
                foreach (GoodsKnowledgeEntity item in list)
                {
                    if (!string.IsNullOrEmpty(item.ImgFileName))
                    {
                        GoodsKnowledgeImageHelper.UploadImageIfServerHaveNot(item.ImgFileName);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Exception(e,KeyValues.DbConfigPath);
            }
        }
        #endregion

        #region 低层次，带多个过滤条件的查询
        /// <summary>
        /// 只用于比较场合，会自动转化为比较用的部分昵称
        /// </summary>
        public static string GetDbPath(string copyOrPlainName)
        {
            // Two names with the same main part resolve to the same store.
            return TbNickHelper.GetMainPart(copyOrPlainName);
        }

        /// <summary>
        /// 搜索框出现时，会搜索商品知识
        /// </summary>
        internal static List<GoodsKnowledgeEntity> SearchGoodsKnowledgeEntity(string targetCustomId, string keywordsText, List<long> priorityNumIids)
        {
            List<GoodsKnowledgeEntity> result = null;
            if (string.IsNullOrEmpty(keywordsText))
            {
                // With no keywords, entries come back unsorted and result may be null;
                // MoveUpByOrder turns a null into an empty list.
                result = DbHelper.Select<GoodsKnowledgeEntity>(GetDbPath(targetCustomId));
            }
            else
            {
                string[] arr = keywordsText.xSplitBySpace(StringSplitOptions.RemoveEmptyEntries);
                result = DbHelper.Select<GoodsKnowledgeEntity>(GetDbPath(targetCustomId), p =>
                {
                    bool ret = true;

                    foreach (var token in arr)
                    {
                        // Every token must appear in the title or in the content. If the split
                        // produced no tokens, every entry passes.
                        if (!p.Title.Contains(token) && !p.Content.Contains(token))
                        {
                            ret = false; break;
                        }
                    }
                    return ret;
                });
                //排序，让标题关键词靠前的搜索结果靠前
                if (result.xCount() > 0)
                {
                    // The cache lets each entity be scored once, even though Sort calls the
                    // comparer many times.
                    Dictionary<GoodsKnowledgeEntity, int> scoreCache = new Dictionary<GoodsKnowledgeEntity, int>();
                    result.Sort((a, b) =>
                        {
                            int scoreA = GetScore(a, arr, scoreCache);
                            int scoreB = GetScore(b, arr, scoreCache);
                            // Ascending order, so a smaller score (a token found earlier in the
                            // title) comes first.
                            return scoreA.CompareTo(scoreB);
                        });
                }
            }

            // De-duplication runs after ranking, so of two equal entries the better-ranked one is
            // kept.
            result = MoveUpByOrder(targetCustomId, result); ;
            return result;
        }
        private static List<GoodsKnowledgeEntity> MoveUpByOrder(string targetCustomId,List<GoodsKnowledgeEntity> result)
        {
            List<GoodsKnowledgeEntity> finalResult = new List<GoodsKnowledgeEntity>();
            HashSet<string> keyHs = new HashSet<string>();
            // When this setting is on, entries are keyed by trimmed Title followed by trimmed
            // Content, and only the first entry for each key is kept, in the current order.
            // Otherwise the list passes through as it is.
            if (CtlSearch.LocalParams.IsGoodsSearchArroundAllEntry(targetCustomId))
            {
                if (!result.xIsNullOrEmpty())
                {
                    foreach (GoodsKnowledgeEntity entry in result)
                    {
                        string key = string.Format("{0}{1}", entry.Title.Trim(), entry.Content.Trim());
                        if (!keyHs.Contains(key))
                        {
                            keyHs.Add(key);
                            finalResult.Add(entry);
                        }
                    }
                }
            }
            else
            {
                finalResult = result ?? new List<GoodsKnowledgeEntity>();
            }
            return finalResult;
        }

        private static int GetScore(GoodsKnowledgeEntity a, string[] arr,
            Dictionary<GoodsKnowledgeEntity,int> scoreCache)
        {
            if (!scoreCache.ContainsKey(a))
            {
                // Score is the smallest index at which any token occurs in the title, or 1000 when
                // none does. E.g. tokens ["shirt","red"] on the title "red shirt" give indices 4
                // and 0, so the score is 0. A title match at index 1000 or beyond ranks no better
                // than an entry with no title match.
                int cost = int.MaxValue;
                int minIdxOfTitle = int.MaxValue;
                foreach (var token in arr)
                {
                    int idxOfTitle = a.Title.IndexOf(token);
                    if (idxOfTitle >= 0 && idxOfTitle < minIdxOfTitle)
                    {
                        minIdxOfTitle = idxOfTitle;
                    }
                }
                if (minIdxOfTitle < int.MaxValue)
                {
                    cost = minIdxOfTitle;
                }
                else
                {
                    cost = 1000;
                }
                scoreCache[a] = cost;
            }

            return scoreCache[a];
            
        }

        /// <summary>
        /// 与商品知识建议中，按下回车
        /// </summary>
        /// <returns>可能为空(列表中没有的标题被选中),返回的是深拷贝对象</returns>
        internal static GoodsKnowledgeEntity FindEqualsTitle(string tac, string token)
        {
            GoodsKnowledgeEntity ret = null;
            if (!string.IsNullOrEmpty(tac))
            {
                // tac is used directly as the store path, without going through GetDbPath, while
                // token is first reduced to its main part. An empty or null tac returns null.
                ret = DbHelper.FirstMatch<GoodsKnowledgeEntity>
                    (tac, TbNickHelper.GetMainPart(token));
            }

            return ret;
        }
        #endregion
    }
}
