/*
 * Holds one chat conversation between a shop's service accounts and a buyer as a list of Statement
 * objects, and derives lazily cached views from it: question-answer pairs, buyer name, the
 * segments before the first and after the last pair, start and end time, and scored product and
 * category IDs. Create stores the list and runs ParseStatements, which groups a filtered copy into
 * alternating buyer and shop runs; each derived property getter parses again only while its
 * backing field is still null. JoinStatements and MergeStatements build a new Dialog from a
 * combined, time-ordered list, using GetDroppedStatement to choose between two statements that
 * share a time and speaker role. Equality compares buyer, seller and the statements position by
 * position.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using ErenLib;
using ErenLib.Extensions;
using EaseTalkClientServerShare;
using EaseTalk;
using EaseTalk.Common;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using Newtonsoft.Json;

namespace EaseTalk.HistoryChatRecord
{
    /// <summary>
    /// Only Statements and SellerName are public properties without JsonIgnore, so Newtonsoft
    /// serializes just those two; every other view is rebuilt by parsing on first read after
    /// deserialization.
    /// </summary>
    public class Dialog : IEquatable<Dialog>
    {
        #region 公开方法

        /// <summary>
        /// 获取本对话中与各时间点相关联的产品ID及其关联权重。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<Int64, double> GetContextNumiidsWithScore()
        {
            // The result is computed once and cached; nothing in this class resets the cache, so
            // later changes to Statements do not affect it.
            if (_contextNumiidsWithScore == null)
            {
                var result = new Dictionary<Int64, double>();

                try
                {
                    var numiids = new List<Int64>();
                    // Walks from the newest statement backwards and keeps only the first statement
                    // found with a non-empty ContextNumiids list whose BatTime.Diff is under 12
                    // hours; older statements are never consulted.
                    if (!Statements.xIsNullOrEmpty<Statement>())
                    {
                        //1.取得最接近当前时间点的一条关联信息。
                        for (var i = Statements.Count - 1; i >= 0; i--)
                        {
                            var ns = Statements[i].ContextNumiids;
                            if ((!ns.xIsNullOrEmpty<Int64>()) &&
                                (BatTime.Diff(Statements[i].Time).TotalHours < 12d))
                            {
                                numiids.AddRange(ns);
                                break;
                            }
                        }
                    }

                    /*  2.按如下权重计算：最近的为1.0，依次递减0.1
                     *    出现的重复的权重进行叠加，但叠加后不得超过1.0.
                     */
                    numiids?.Remove(0);
                    // Position i scores 1.0 - 0.1*i, becoming 0.1 from i = 10 on; a repeated ID
                    // adds its earlier score, is capped at 1.0, and any position after the first
                    // is capped at 0.9. Example [5, 7, 5]: 5 gets 1.0, 7 gets 0.9, then 5 gets 0.8
                    // + 1.0, capped to 1.0 and then to 0.9.
                    for (var i = 0; i < numiids.Count; i++)
                    {
                        var numiid = numiids[i];
                        var score = (1d - (i * 0.1));
                        if (score <= 0d)
                            score = 0.1d;
                        if (result.ContainsKey(numiid))
                        {
                            //多个关联货品的不同位置，或者多个货品在历史对话中多次出现，都要为该货品叠加一点分数
                            score += result[numiid];
                        }
                        if (score > 1.0)
                            score = 1.0;
                        if ((i > 0) && (score > 0.9d))
                            score = 0.9d;
                        result[numiid] = score;
                    }

                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                // Even when an exception is logged, whatever was scored before it is cached and
                // returned.
                _contextNumiidsWithScore = result;
            }
            return _contextNumiidsWithScore;
        }


        /// <summary>
        /// Returns a new Dialog; the Mark flags are written onto the shared Statement objects
        /// themselves, so after the call this dialog's statements read false and those in slist
        /// read true.
        /// </summary>
        public Dialog JoinStatements(List<Statement> slist, string seller)
        {
            // Copies the list so sorting and removal below do not reorder or shrink this dialog's
            // own Statements list.
            var dlist = new List<Statement>(this.Statements ?? new List<Statement>());

            dlist.ForEach((x) => x.Mark = false);
            slist.ForEach((x) => x.Mark = true);

            dlist.AddRange(slist);

            dlist = Statement.StableSortByTime(dlist);

            //清理重复或无用的片断。例如：有的聊天记录只有时间精度只有分钟，这样就导致多份聊天记录可能都会加载重复的片断。
            for (var i = 1; i < dlist.Count; i++)
            {
                var cur = dlist[i - 1];
                var next = dlist[i];

                // Only adjacent statements with an equal time, the same role and different origins
                // (one existing, one incoming) count as duplicates, which is why the Mark flags
                // were set first.
                if ((cur.Time == next.Time) && (cur.Mark != next.Mark) && (cur.SpeakerRole == next.SpeakerRole))
                {
                    var item = GetDroppedStatement(cur, next);

                    dlist.Remove(item);
                    // Steps back so the survivor is compared again with the statement that moved
                    // into the next slot.
                    i--;
                }
            }

            // Create returns null if the joined list is empty.
            return Dialog.Create(dlist, seller);
        }



        /// <summary>
        /// 把slist中的消息合并入obj；若obj为空，则直接用slist创建新的对话。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dialog MergeStatements(Dialog obj, List<Statement> slist, string seller)
        {
            // With no existing dialog the result is whatever Create gives, which is null for an
            // empty slist.
            if (obj == null)
            {
                return Create(slist, seller);
            }
            else
            {
                return obj.MergeStatements(slist, seller);
            }
        }


        /// <summary>
        /// 把slist中的消息按时间顺序合并入本对话，返回合并后的新对话；若slist为空，则返回本对话。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dialog MergeStatements(List<Statement> slist, string seller)
        {
            Dialog result = null;
            if (slist.xIsNullOrEmpty<Statement>())
            {
                result = this;
            }
            else if (Statements.xIsNullOrEmpty<Statement>())
            {
                result = Create(slist, seller);
            }
            else
            {
                // Existing statements go in as the first list, so on a time tie with different
                // roles the existing one is placed first.
                var slist2 = CombineStatementList(Statements, slist);
                result = Create(slist2, seller);
            }
            return result;
        }

        /// <summary>
        /// 按时间顺序合并两个消息列表，时间相同且发言人身份相同的消息只保留一条。
        /// </summary>
        /// <param name="slist1">First list of statements.</param>
        /// <param name="slist2">Second list of statements.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<Statement> CombineStatementList(List<Statement> slist1, List<Statement> slist2)
        {
            // Two-pointer merge of the two time-sorted lists. Example: times [1, 3] and [2, 3]
            // with both 3s from the same role give [1, 2, 3], one of the 3s chosen by
            // GetDroppedStatement and both indices advanced.
            var result = new List<Statement>();
            slist1 = Statement.StableSortByTime(slist1);
            slist2 = Statement.StableSortByTime(slist2);
            int idx1 = 0, idx2 = 0;
            while (idx1 < slist1.Count && idx2 < slist2.Count)
            {
                var a1 = slist1[idx1];
                var a2 = slist2[idx2];
                var item = PickNextStatement(a1, a2, out bool ignorex);
                result.Add(item);
                if (item == a1)
                {
                    idx1++;
                    if (ignorex) idx2++;
                }
                else
                {
                    idx2++;
                    if (ignorex) idx1++;
                }
            }
            // The loop ends when one list is used up, so at most one of these two branches appends
            // the rest of the other list.
            if (idx1 < slist1.Count)
            {
                Util.Assert((idx2 >= slist2.Count));
                result.AddRange(slist1.xGetRange<Statement>(idx1));
            }
            if (idx2 < slist2.Count)
            {
                Util.Assert((idx1 >= slist1.Count));
                result.AddRange(slist2.xGetRange<Statement>(idx2));
            }
            return result;
        }

        /// <summary>
        /// 仅供CombineStatementList使用。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Statement PickNextStatement(Statement a, Statement b, out bool ignorex)
        {
            // ignorex is true only when a and b are duplicates, telling the caller to advance past
            // both.
            ignorex = false;
            Statement item = null;
            if (a.Time < b.Time)
            {
                item = a;
            }
            else if (a.Time > b.Time)
            {
                item = b;
            }
            else
            {
                if (a.SpeakerRole == b.SpeakerRole)
                {
                    var xac = GetDroppedStatement(a, b);
                    // Keeps whichever of the two GetDroppedStatement did not choose.
                    item = (xac == a) ? b : a;
                    ignorex = true;
                }
                else
                {
                    // Same time but different roles are both kept; a goes first and b is picked on
                    // the next iteration.
                    item = a;
                }
            }
            return item;
        }


        /// <summary>
        /// 比较两条发言人身份相同、时间完全相同的消息，返回应舍弃的那一条。
        /// </summary>
        /// <returns>应舍弃的消息。</returns>
        /// <param name="a">a 与 b 是发言人同一种身份，且时间完全相同的消息。</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Statement GetDroppedStatement(Statement a, Statement b)
        {
            // Identical messages: the lower ImportSource value is kept; on equal sources the one
            // with Mark true is dropped, or b when a is not marked (so b is dropped when both are
            // false, a when both are true). Different messages: the shorter is dropped, and a on
            // equal length, e.g. "ok" is dropped against "ok, thanks".
            Statement result = null;
            if (a.Message == b.Message)
            {
                var x = (int)a.ImportSource - (int)b.ImportSource;
                if (x == 0)
                {
                    if (a.Mark)
                    {
                        result = a;    //mark为真的消息是新加入的消息，重复时舍弃。
                    }
                    else
                    {
                        result = b;
                    }
                }
                else if (x < 0)
                {
                    result = b;
                }
                else
                {
                    result = a;
                }
            }
            else
            {
                if (a.Message.Length > b.Message.Length)
                {
                    result = b;
                }
                else
                {
                    result = a;
                }
            }
            return result;
        }
  
        /// <summary>
        /// Maps each scored product ID to its category IDs; a category takes the highest score
        /// among its products. Example: product 5 (1.0) with {3, 4} and product 7 (0.9) with {4, 8}
        /// give 3:1.0, 4:1.0, 8:0.9. Cached once, like the product scores.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<Int64, double> GetContextCatalogIdsWithScore()
        {
            if (_contextCatalogIdsWithScore == null)
            {
                var result = new Dictionary<Int64, double>();

                try
                {
                    var context = GetContextNumiidsWithScore();
                    var seller = TbNickHelper.GetMainPart(SellerName);

                    foreach (var v in context)
                    {
                        var oldScore = v.Value;
                        var catalogIds = GetCatalogIds(v.Key);
                        // Category ID 0 is discarded; GetCatalogIds never returns null, so the
                        // loop below always has a set.
                        catalogIds?.Remove(0);
                        foreach (var catalogId in catalogIds)
                        {
                            if (!result.ContainsKey(catalogId) || result[catalogId] < oldScore)
                            { result[catalogId] = oldScore; }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                _contextCatalogIdsWithScore = result;
            }
            return _contextCatalogIdsWithScore;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private HashSet<Int64> GetCatalogIds(Int64 numiid)
        {
            HashSet<Int64> result = null;
            // The keys of the dictionary looked up for this product and seller become the ID set;
            // an empty or missing lookup yields an empty set.
            var catalogDic = BasicGoodsInfoManager.UseCidsDicFromLocal(numiid, SellerName);

            if (!catalogDic.xIsNullOrEmpty<KeyValuePair<Int64, string>>())
            {
                result = HashSetEx.Create<Int64>(catalogDic.Keys);
            }
            else
            {
                result = new HashSet<Int64>();
            }

            return result;
        }
        #endregion

        #region 属性

        /// <summary>
        /// 第一轮问答之前的消息。
        /// </summary>
        [JsonIgnore]
        public List<Statement> HeaderStatements
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Parsing fills all derived fields at once; the setters turn null into an empty
                // list, so after one parse this getter does not parse again.
                if (_headStatements == null)
                {
                    ParseStatements();
                }
                return _headStatements;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            { _headStatements = (value ?? new List<Statement>()); }
        }

        /// <summary>
        /// 最后一轮问答之后的消息。
        /// </summary>
        [JsonIgnore]
        public List<Statement> TailStatements
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Same lazy rule as HeaderStatements; an empty tail is stored as an empty list,
                // not null.
                if (_tailStatements == null)
                {
                    ParseStatements();
                }
                return _tailStatements;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            { _tailStatements = (value ?? new List<Statement>()); }
        }

        /// <summary>
        /// 指交谈中的每一组一问一答。
        /// </summary>
        [JsonIgnore]
        public IEnumerable<QuestionAnswerPair> QuestionAnswerPairs
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_questionAnswerPairs == null)
                {
                    ParseStatements();
                }
                return _questionAnswerPairs;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            { _questionAnswerPairs = ((List<QuestionAnswerPair>)value) ?? (new List<QuestionAnswerPair>()); }
        }

        /// <summary>
        /// 包含了本类(Dialog)中的所有聊天消息。
        /// </summary>
        public List<Statement> Statements { [MethodImpl(MethodImplOptions.NoInlining)] get => _statements; [MethodImpl(MethodImplOptions.NoInlining)] set => _statements = value; }

        /// <summary>
        /// 卖家（客服）账号名称。
        /// </summary>
        public string SellerName { [MethodImpl(MethodImplOptions.NoInlining)] get => _sellerName; [MethodImpl(MethodImplOptions.NoInlining)] set => _sellerName = value; }

        /// <summary>
        /// 买家的名称。
        /// </summary>
        [JsonIgnore]
        public string BuyerName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Null means not yet parsed; the setter turns a missing buyer into "", so a dialog
                // with no buyer statement is parsed only once.
                if (_buyerName == null)
                {
                    ParseStatements();
                }
                return _buyerName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            { _buyerName = (value ?? ""); }
        }

        /// <summary>
        /// Backed by a nullable field whose null means not yet parsed; an empty dialog reports
        /// DateTime.MaxValue for both times.
        /// </summary>
        [JsonIgnore]
        public DateTime StartTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_startTime == null)
                {
                    ParseStatements();
                }
                return _startTime.Value;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            { _startTime = value; }
        }

        [JsonIgnore]
        public DateTime EndTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_endTime == null)
                {
                    ParseStatements();
                }
                return _endTime.Value;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            { _endTime = value; }
        }

        #endregion

        #region 静态方法  Create

        /// <summary>
        /// Returns null for a null or empty list. The list is stored as given, so the caller's
        /// later changes to it show in Statements; it is not sorted here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        /// <summary>
        /// <para>
        /// 直接使用参数hslist作为本类的Statements（不进行深复制），并把本类的各属性进行初始化。
        /// </para>
        /// </summary>
        public static Dialog Create(List<Statement> hslist, string seller)
        {
            if (hslist.xIsNullOrEmpty<Statement>()) return null;

            var obj = new Dialog();
            obj.SellerName = seller;
            obj.Statements = hslist;
            // 这一步实际上构造了一问一答对话片段（Dialog的属性）。将hslist解析为对话
            obj.ParseStatements(); //初始化如下几个属性等：  QuestionAnswerPairs、BuyerName、HeaderStatements、TailStatements、StartTime、EndTime。
            return obj;
        }

        /// <summary>
        /// 截取最后一轮问答之后的片段。<para>
        /// 注意：</para> <para>如果qalist为空：hslist为空时返回空；hslist的第一条消息经QnHelper判定为真时返回空，否则返回hslist。</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Statement> GetTailStatements(List<Statement> hslist, IEnumerable<QuestionAnswerPair> qalist, string seller)
        {
            // With no pairs the whole list is the tail unless its first speaker is a shop account,
            // the reverse of GetHeaderStatements, so a pairless dialog falls wholly into one of
            // the two segments.
            if (qalist.xIsNullOrEmpty<QuestionAnswerPair>())
            {
                if (hslist.xIsNullOrEmpty<Statement>())
                    return null;
                else
                {
                    if (TbNickHelper.IsSameShopAccount(hslist[0].Speaker, seller))
                        return null;
                    else
                        return hslist;
                }
            }
            // The tail starts after the last statement of the last answer, located by Equals; the
            // pairs were built from a filtered copy of the same Statement objects, so it is
            // expected to be present.
            var EdKBD = qalist.Last().AnswerStaments.Last();
            int px = hslist.FindLastIndex((a) => a.Equals(EdKBD));
            Util.Assert(px >= 0 && px < hslist.Count);
            // Returns null when the last answer is the final statement; the property setter turns
            // that into an empty list.
            if (px == hslist.Count - 1) return null;
            return hslist.xCopy<Statement>(px + 1, -1);
        }

        /// <summary>
        /// 截取第一轮问答之前的片段。<para/>
        /// 注意：如果qalist为空：hslist为空时返回空；hslist的第一条消息经QnHelper判定为真时返回hslist，否则返回空。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Statement> GetHeaderStatements(List<Statement> hslist, IEnumerable<QuestionAnswerPair> qalist, string seller)
        {
            if (qalist.xIsNullOrEmpty<QuestionAnswerPair>())
            {
                if (hslist.xIsNullOrEmpty<Statement>())
                    return null;
                else
                {
                    if (TbNickHelper.IsSameShopAccount(hslist[0].Speaker, seller))
                        return hslist;
                    else
                        return null;
                }
            }

            // Example: [shop greeting, buyer question, shop answer] gives a header of [shop
            // greeting].
            var xb = qalist.First().QuestionStaments.First(); //第一轮问答中的第一条提问。
            int px = hslist.FindIndex((a) => a.Equals(xb));

            // Null when the first question is the very first statement or is not found.
            if (px <= 0) return null;

            return hslist.xCopy<Statement>(0, px);
        }
        #endregion

        #region 解析
      
        /// <summary>
        /// Same grouping as ParseStatements but keeps statements sent within one second of the
        /// other side; the result is not cached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<QuestionAnswerPair> GetAllQuestionAnswerPairs()
        {
            string buyer;
            return ParseQuestionAnswerPair(Statements, SellerName, out buyer, false);
        }


        /// <summary>
        /// Order matters: the pairs must be set before HeaderStatements and TailStatements, which
        /// are computed from them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ParseStatements()
        {
            string buyer;
            QuestionAnswerPairs = ParseQuestionAnswerPair(Statements, SellerName, out buyer);
            BuyerName = buyer;
            HeaderStatements = GetHeaderStatements(Statements, QuestionAnswerPairs, SellerName);
            TailStatements = GetTailStatements(Statements, QuestionAnswerPairs, SellerName);

            // Takes the first and last stored statements as they are; since Create does not sort,
            // these are the endpoints of the list order.
            if (!Statements.xIsNullOrEmpty<Statement>())
            {
                StartTime = Statements[0].Time;
                EndTime = Statements[Statements.Count - 1].Time;
            }
            else
            {
                StartTime = DateTime.MaxValue;
                EndTime = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// The buyer name is found by SpeakerRole, while grouping below decides sides by
        /// IsSameShopAccount against the seller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<QuestionAnswerPair> ParseQuestionAnswerPair(List<Statement> hslist, string seller, out string buyer, bool removeFastReplyedStatement = true)
        {
            var result = new List<QuestionAnswerPair>();

            //1.1 尝试找到买家名称
            buyer = FindBuyerName(hslist, seller);

            try
            {
                //1.2 为方便后面提取，这里拷贝一个过滤后的聊天消息列表
                hslist = FilterStatements(hslist, removeFastReplyedStatement);

                //2.对聊天消息列表进行“一问一答”分组处理：
                while (hslist.Count > 0)    //每次从hslist中取出一组买家消息与其后的一组客服消息，取出的消息同时从hslist中移除。
                {
                    // Example: [S greet, B q1, B q2, S a1, B q3] forms one pair ([q1, q2], [a1]);
                    // the leading greeting is discarded while looking for a buyer run, and q3 has
                    // no answer, so the loop stops.
                    var aBuyer = TakeBuyerStatements(hslist, seller);   //取出当前hslist中最前面的连续来自buyer的多条消息
                    var qaServicer = TakeServicerStatements(hslist, seller);//取出当前hslist中最前面的连续来自Servicer的多条消息

                    if ((ErenLib.Extensions.ListEx.xCount<Statement>(aBuyer) > 0)
                        && (ErenLib.Extensions.ListEx.xCount<Statement>(qaServicer) > 0))
                    {//保证不会有不完整的QA列表（至少得从买家开口问，而且得有客服解答）
                        var qa = new QuestionAnswerPair(aBuyer, qaServicer);
                        result.Add(qa);
                    }
                    else
                    {
                        // Stops at the first incomplete round; statements left after it belong to
                        // no pair.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the pairs built so far are returned.
                Log.Exception(ex);
            }
            return result;
        }

        /// <summary>
        /// 从后往前查找，以最后一条买家消息的发言人作为买家名称。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FindBuyerName(List<Statement> hslist, string seller)
        {
            // Null when no statement has the Buyer role.
            string result = null;
            for (var i = hslist.Count - 1; i >= 0; i--)
            {
                var current = hslist[i];
                if (current.SpeakerRole == Statement.Role.Buyer)
                {
                    result = current.Speaker;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 只保留有信息的消息；如需要，再移除紧跟在另一身份消息之后1秒内的消息。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Statement> FilterStatements(List<Statement> slist, bool removeFastReplyedStatement)
        {
            // Keeps only statements with HasInfomation; the list is new even when nothing is
            // removed.
            var result = slist.Where((x) => x.HasInfomation).ToList();
            if (removeFastReplyedStatement)
            {
                for (var i = 1; i < result.Count; i++)
                {
                    var pre = result[i - 1];
                    var current = result[i];

                    // A statement from a different role less than one second after the kept
                    // predecessor is removed; stepping back compares the next one with that same
                    // predecessor. Example: buyer at 0.0 s, shop at 0.5 s and 0.9 s: both shop
                    // statements go.
                    if ((current.SpeakerRole != pre.SpeakerRole) && ((current.Time - pre.Time).TotalSeconds < 1.0))
                    {
                        result.RemoveAt(i);
                        i--;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 取出当前hslist中最前面的连续来自Servicer的多条消息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Statement> TakeServicerStatements(List<Statement> slist, string seller)
        {
            return TakeStatementsOfSide(slist, seller, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Statement> TakeStatementsOfSide(List<Statement> slist, string seller, bool forShop)
        {
            // Leading runs from the other side are removed and discarded until a run of the wanted
            // side is found; null when the list runs out.
            while (slist.Count > 0)
            {
                var qaServicer = TakeLeadingSpeakerStatements(slist);
                if (qaServicer != null && qaServicer.Count > 0)
                {
                    string sellerInShop = qaServicer[0].Speaker;
                    if (forShop)
                    {
                        if (TbNickHelper.IsSameShopAccount(sellerInShop, seller) == true)
                            return qaServicer;                        
                    }
                    else
                    {
                        if (TbNickHelper.IsSameShopAccount(sellerInShop, seller) == false)
                            return qaServicer;
                    }
                }
                else
                    return null;
            }
            return null;
        }

        /// <summary>
        /// 取出并移除当前slist中最前面的、与第一条消息的发言人属于同一店铺账号的连续多条消息。slist为空时返回null。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Statement> TakeLeadingSpeakerStatements(List<Statement> slist)
        {
            // The first statement's speaker is the reference; every following statement that
            // IsSameShopAccount matches with it joins the run.
            if (slist == null || slist.Count == 0) return null;
            string seller = slist[0].Speaker;

            var result = new List<Statement>();
            while (slist.Count > 0)
            {
                if (TbNickHelper.IsSameShopAccount(slist[0].Speaker, seller))
                {
                    result.Add(slist[0]);
                    // Removes from the caller's list, which is how the Take methods consume the
                    // shared working list.
                    slist.RemoveAt(0);//取出最前面的一条
                }
                else
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// 取出当前hslist中最前面的连续来自买家（非本店账号）的多条消息。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Statement> TakeBuyerStatements(List<Statement> slist, string seller)
        {
            return TakeStatementsOfSide(slist, seller, false);
        }
        #endregion

        #region Equatable

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            // A non-Dialog argument becomes null, which compares unequal.
            return Equals(obj as Dialog);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // XOR of the statement hashes, so equal dialogs get equal hashes; a null list gives -1
            // and an empty one 0.
            var result = -1;

            if (Statements == null)
            {
                result = -1;
            }
            else if (Statements.Count == 0)
            {
                result = 0;
            }
            else
            {
                result = Statements[0].GetHashCode();
                for (var i = 1; i < Statements.Count; i++)
                {
                    result = result ^ Statements[i].GetHashCode();
                }
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(Dialog obj)
        {
            var result = false;

            if (obj != null)
            {
                // Reading BuyerName may trigger parsing on either dialog; with no operator
                // overload here, == is reference equality.
                result = (this == obj) ||
                    ((BuyerName == obj.BuyerName)
                    && (SellerName == obj.SellerName)
                    && (StatementListEquals(Statements, obj.Statements)));
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool StatementListEquals(List<Statement> hsl1, List<Statement> hsl2)
        {
            var result = false;

            // Two null lists are equal; a null and a non-null list are not.
            if ((hsl1 == null) || (hsl2 == null))
            {
                result = ((hsl1 == null) && (hsl2 == null));
            }
            else if (hsl1.Count == hsl2.Count)
            {
                result = true;
                // Statements must match position by position, so the same statements in another
                // order are unequal.
                for (var i = 0; i < hsl1.Count; i++)
                {
                    if (!hsl1[i].Equals(hsl2[i]))
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        #endregion

        #region Fileds

        /// <summary>
        /// Null means not yet parsed; after parsing it holds a list, possibly empty.
        /// </summary>
        private List<Statement> _headStatements = null; //第一轮问答之前的对话。若无消息，则为空（而非null）
        private List<Statement> _tailStatements = null; //最后一轮问答之后的对话。若无消息，则为空（而非null）

        /// <summary>
        /// Null until GetContextNumiidsWithScore first runs.
        /// </summary>
        private Dictionary<Int64, double> _contextNumiidsWithScore = null;   //本类标识的对话所关联到的产品ID（及其响应权重），当然，本属性总是处于延迟加载状态

        /// <summary>
        /// Null until GetContextCatalogIdsWithScore first runs.
        /// </summary>
        private Dictionary<Int64, double> _contextCatalogIdsWithScore = null;

        private List<QuestionAnswerPair> _questionAnswerPairs = null;       //本类对话中，BUYER与SELLER的一问一答对话。

        /// <summary>
        /// 包含了本类(Dialog)中的所有聊天消息。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Statement> _statements;

       
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _sellerName;

        /// <summary>
        /// Null means not yet parsed; "" means no buyer statement was found.
        /// </summary>
        private string _buyerName = null;

        #endregion

        #region 对话开始和结束时间点

        /// <summary>
        /// Nullable so that null can mark the times as not yet parsed.
        /// </summary>
        private DateTime? _startTime = null;

        private DateTime? _endTime = null;

        #endregion

        /// <summary>
        /// 仅做init。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dialog() : base()
        {
            // A dialog made with new (as during deserialization) starts unparsed; the first read
            // of a derived property runs ParseStatements.
            _startTime = null;
            _endTime = null;
        }


        /// <summary>
        /// 获取买家的有效消息，但跳过紧跟在卖家消息之后1秒内且长度超过50的消息。
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<Statement> GetBuyerQuestionStatements()
        {
            // Works on the raw Statements, not the filtered copy used for pairs, so the preceding
            // statement may be one without information.
            var result = new List<Statement>();
            for (var i = 0; i < Statements.Count; i++)
            {
                var si = Statements[i];

                if (si.SpeakerRole == Statement.Role.Buyer &&
                    si.HasInfomation &&
                    IsQuickLongMessageAfterSeller(Statements, si, i) == false)
                {
                    result.Add(si);
                }
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsQuickLongMessageAfterSeller(List<Statement> slist, Statement si, int cur)
        {
            bool result = false;

            //上一条是卖家消息，本条在其后1秒内发出且长度超过50时，返回真。
            if (cur > 0)
            {
                var pre = Statements[cur - 1]; 
                if (pre.SpeakerRole == Statement.Role.Seller &&
                    (si.Time - pre.Time).TotalSeconds <= 1 &&
                    si.Message.Length > 50)
                {
                    result = true;
                }
            }   
            return result;
        }
    }
}
