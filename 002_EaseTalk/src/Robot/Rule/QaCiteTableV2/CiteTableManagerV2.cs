/*
 * Keeps one CiteTableV2 per account key in a shared static dictionary and routes every matching,
 * suggestion, answer and rule-update request to the table for that account, creating it on first
 * use. Chat-record events feed new QA pairs into the tables, and clearing all records rebuilds
 * every table from scratch. Answer results are post-processed: the configured store-series prefix
 * is stripped from the answer text, and duplicate answers are replaced with unused alternatives
 * from the same rule or dropped. Right-panel matches are cached by question, account and context
 * sets, then filtered so that goods-specific rules only appear for a matching goods or category
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using ErenLib;
using ErenLib.Collection;
using EaseTalk.RobotV2;
using EaseTalk.HistoryChatRecord;

using ErenLib.Extensions;
using EaseTalk.Common.Account;
using EaseTalkClientServerShare.Entity;
using System.Windows;
using System.Windows.Threading;

namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    partial class CiteTableManagerV2
    {
        static ConcurrentDictionary<string, CiteTableV2> _dict = new ConcurrentDictionary<string, CiteTableV2>();

        /// <summary>
        /// Cache of right-panel match results keyed by the string from MakeItemRightPanelKey.
        /// </summary>
        static Cache<string, HashSet<RobotRuleEntityV2>> _rightPanelAnswerCache = new Cache<string, HashSet<RobotRuleEntityV2>>(100, 60);

        public static HashSet<RobotRuleEntityV2> GetMatchedRuleForRightPanel(string question, string dbAccount, HashSet<long> contextNumiid = null, HashSet<long> contextCatId = null, bool isRefresh = true)
        {
            // The key uses the raw question, so two inputs that normalize to the same text still
            // get separate cache entries.
            string key = MakeItemRightPanelKey(question, dbAccount, contextNumiid, contextCatId);
            // On a cache miss the lambda runs the full table match; isRefresh is passed through to
            // the cache unchanged.
            var r = _rightPanelAnswerCache.GetValue(key, () => GetMatchedRuleForRightPanelInner(question, dbAccount, contextNumiid, contextCatId), isRefresh);
            return r;
        }

        private static string MakeItemRightPanelKey(string a, string b, HashSet<long> c, HashSet<long> d)
        {
            // Joins the four parts with "||", e.g. question "hi" and account "acc" give
            // "hi||acc||" followed by the two set renderings, so different context sets yield
            // different keys.
            return string.Format("{0}||{1}||{2}||{3}", a, b, c.xToString(), d.xToString());
        }

        private static HashSet<RobotRuleEntityV2> GetMatchedRuleForRightPanelInner(string question, string dbAccount, HashSet<long> contextNumiid = null, HashSet<long> contextCatId = null)
        {


            HashSet<RobotRuleEntityV2> r = null;

            try
            {
                // Normalization happens here, after the cache key is built, so only the table
                // lookup sees the normalized question.
                question = RobotRuleEntityV2.NormalizeQuestionString(question);
                r = GetTableByDbAccount(dbAccount).GetMatchedRuleForRightPanel(question, contextNumiid, contextCatId);


                //对curContext相关进行过滤
                if (!r.xIsNullOrEmpty())
                {
                    // Drops rules whose remembered goods or category ids do not fit the current
                    // context, keeping only the rules for which IsRuleRemeberedMatchContext
                    // returns true.
                    r = r.Where(i => IsRuleRemeberedMatchContext(i, contextNumiid, contextCatId)).Create();
                }
            }
            catch (Exception ex)
            {
                // If the table call throws, null is returned; if only the filter throws, r still
                // holds the unfiltered set.
                Log.Exception(ex, "匹配规则", "SentinelWatingAnswer");
            }

            return r;
        }

        /// <summary>
        /// A null rule, or one with neither goods ids nor category ids, matches any context. With
        /// only one kind of id, that kind must overlap the context. With both, either overlap
        /// suffices: rule goods {1,2} and category {9} against context goods {3} and category {9}
        /// gives false || true = true.
        /// </summary>
        public static bool IsRuleRemeberedMatchContext(RobotRuleEntityV2 rule, HashSet<long> curContextNumiids, HashSet<long> curContextCatIds)
        {
            bool r = true;

            if (rule != null)
            {
                var ruleNumiid = rule.GetGoodsNumiids();
                var ruleCatIds = rule.GetGoodsCatIds();

                bool condRuleEmpty = ruleNumiid.xIsNullOrEmpty();
                bool condCatEmpty = ruleCatIds.xIsNullOrEmpty();

                if (condRuleEmpty)
                {
                    if (condCatEmpty)
                    {
                        r = true;
                    }
                    else
                    {
                        r = IsMatch(ruleCatIds, curContextCatIds);
                    }
                }
                else
                {
                    if (condCatEmpty)
                    {
                        r = IsMatch(ruleNumiid, curContextNumiids);
                    }
                    else
                    {
                        r = IsMatch(ruleNumiid, curContextNumiids) || IsMatch(ruleCatIds, curContextCatIds);
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// A null rule set counts as a match; a non-null rule set needs a non-empty context that
        /// shares at least one id, e.g. {1,2} vs {2,5} is true, {1,2} vs empty is false.
        /// </summary>
        private static bool IsMatch(HashSet<long> idOfRule, HashSet<long> idOfContext)
        {
            bool r = true;

            if (idOfRule != null)
            {
                if (!idOfContext.xIsNullOrEmpty() )
                {
                    r = idOfRule.Intersect(idOfContext).Any();
                }
                else
                {
                    r = false;
                }
                    
            }

            return r;
        }

        public static List<string> GetKeysOfDict()
        {
            return _dict.Keys.ToList();
        }

        /// <summary>
        /// Runs once, on first use of the class, so the event subscriptions and QaSyner.Init happen
        /// before any table is used.
        /// </summary>
        static CiteTableManagerV2()
        {
            ChatRecordManager.EvAddedQAPair += ChatRecordManager_QaChanged;
            ChatRecordManager.EvClearAll += ChatRecordManager_SessionChanged;
            QaSyner.Init();
        }

        private static void ChatRecordManager_SessionChanged(object sender, ChatRecordChangedEventArgs e)
        {
            ReInitCiteTables();
        }

        public static void ReInitCiteTables()
        {
            try
            {
                // The new dictionary is swapped in before the loop, so tables created during the
                // rebuild land in the fresh dictionary while the loop still walks the old keys.
                var old = _dict;
                _dict = new ConcurrentDictionary<string, CiteTableV2>();

                foreach (var dbAccount in old.Keys)
                {
                   

                    // Recreates the table for each previously known account and rebuilds its
                    // matching data with true; the old tables are no longer referenced from _dict.
                    var ct = GetTableByDbAccount(dbAccount);
                    ct.MakeMatchingProcess(true);
                }

                // Forces a collection so the discarded tables are reclaimed now rather than later.
                GC.Collect();
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "ReInitCiteTables", "SentinelWatingAnswer");
            }
        }

        private static void ChatRecordManager_QaChanged(object sender, ChatRecordChangedEventArgs e)
        {
            foreach (var item in e.QAList)
            {
                // Each QA pair is routed by its seller main name after
                // AccountHelper.TryFixMainName, creating the table if this account has none yet.
                string dbAccount = AccountHelper.TryFixMainName(item.SellerMainName);
                var citeTable = GetTableByDbAccount(dbAccount);
                citeTable.HandleDBDataQaChanged(item);
            }
        }

        public static void UpdateRuleFromSyn(List<EaseTalkClientServerShare.Entity.RobotRuleEntityV2> elist)
        {
            try
            {
                // Null entries are skipped and deleted rules are removed; an exception stops
                // processing the rest of the list and is only logged.
                foreach (var item in elist.xSafeForEach())
                {
                    if (item != null)
                    {
                        if (item.IsDeleted)
                        {
                            RemoveRule(item);
                        }
                        else
                        {
                            AddOrUpdateRule(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "UpdateRuleFromSyn", "SentinelWatingAnswer");
            }
        }

        public static void AddOrUpdateGlobalRuleSingle(ShortcutEntity entity)
        {
            GetTableByDbAccount(entity.DbAccount)?.AddOrUpdateGlobalRuleSingle(entity);
        }

        public static void AddOrUpdateRule(RobotRuleEntityV2 rule)
        {
            GetTableByDbAccount(rule.DbAccount).AddOrUpdateRule(rule);
        }

        public static void RemoveRule(RobotRuleEntityV2 rule)
        {
            GetTableByDbAccount(rule.DbAccount).RemoveRule(rule);
        }

        public static List<Item4Show> GetInputSugestion(string input, string dbAccount, Dictionary<long, double> contextNumiid = null, int count = 5)
        {
            // Asks the table for twice the requested count and keeps the first count, e.g. count 5
            // fetches 10 and returns 5.
            List<Item4Show> r = GetTableByDbAccount(dbAccount).GetInputSugestion(input, contextNumiid, count * 2).Take(count).ToList();

            return r;
        }

        private static void FixAnswerContentForStoreSeries(List<AnswerWithImage> list)
        {
            foreach (var item in list.xSafeForEach())
            {
                item.Answer = FixAnswerContentForStoreSeries(item.Answer);
            }
        }
        public static List<SmartAnswerMatchInfo> GetAnswersForCustomer(string input, string dbAccount, Dictionary<long, double> contextNumiid = null, Dictionary<long, double> contextCatId = null, int count = 5)
        {
            List<SmartAnswerMatchInfo> r = null;

            try
            {
                // The table receives a new empty list as its last argument.
                r = GetTableByDbAccount(dbAccount).GetAnswersForCustomer(input, contextNumiid, contextCatId, count, new List<SmartAnswerMatchInfo>());

                //针对店铺系列答案进行特别处理 2021年11月24日18:08:46
                FixAnswerContentForStoreSeries(r);

                

                // Deduplication runs after the prefix is stripped, so answers that differ only by
                // the prefix count as the same.
                r = RemoveSameAnswer(r);

            }
            catch (Exception ex)
            {
                Log.Exception(ex, "GetAnswersForCustomer", "SentinelWatingAnswer");
            }

            // Callers never get null; any failure yields an empty list.
            return r ?? new List<SmartAnswerMatchInfo>();
        }

        /// <summary>
        /// Items keep their order. An item whose answer was already seen first tries to switch to
        /// another answer of its own rule, and is kept only if its answer is then new. E.g. A
        /// answers "x", B answers "x" with rule answers ["x","y"]: B becomes "y" and is kept; with
        /// only ["x"], B is dropped.
        /// </summary>
        private static List<SmartAnswerMatchInfo> RemoveSameAnswer(List<SmartAnswerMatchInfo> list)
        {
            var nlist = new List<SmartAnswerMatchInfo>();

            var aset = new HashSet<string>();

            foreach (var item in list)
            {
                ResetSameAnswer(item, aset);

                var r = KeyOfAnswer(item.AnswerWithImg);
                if (!aset.Contains(r))
                {
                    aset.Add(r);
                    nlist.Add(item);
                }
            }

            return nlist;
        }

        private static string KeyOfAnswer(AnswerWithImage answer)
        {
            // Text and image name both form the key, so the same text with a different image is
            // not a duplicate.
            return "[" + answer.Answer + "]||[" + answer.ImageName;
        }

        private static void ResetSameAnswer(SmartAnswerMatchInfo a, HashSet<string> b)
        {
            string k = KeyOfAnswer(a.AnswerWithImg);
            if (b.Contains(k))
            {
                // When no unused alternative exists, the item keeps its duplicate answer and
                // RemoveSameAnswer drops it.
                var r = GetDifferentAnswer(a, b);
                if (r != null)
                {
                    a.AnswerWithImg = r;
                }
            }
        }

        private static AnswerWithImage GetDifferentAnswer(SmartAnswerMatchInfo sa, HashSet<string> aset)
        {
            AnswerWithImage r = null;
            try
            {
                // Candidates come from the item's rule via GetAnswersV3; a missing rule or an
                // exception leaves r null.
                var alist = sa.Rule?.GetAnswersV3();
                if (!alist.xIsNullOrEmpty())
                {
                    r = GetDifferentAnswer(alist, aset);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "GetDifferentAnswer", "SentinelWatingAnswer");
            }

            return r;
        }

        /// <summary>
        /// Returns the first answer, in the rule's list order, whose key is not in aset, or null if
        /// all are taken.
        /// </summary>
        private static AnswerWithImage GetDifferentAnswer(List<AnswerWithImage> alist, HashSet<string> aset)
        {
            AnswerWithImage r = null;

            foreach (var item in alist)
            {
                var k = KeyOfAnswer(item);

                if (!aset.Contains(k))
                {
                    r = item;
                    break;
                }
            }

            return r;
        }

        public static AnswerWithImage GetOneRandomAnsweOfQuestionFullMatch(string input, string dbAccount, Dictionary<long, double> contextNumiid = null, Dictionary<long, double> contextCatId = null)
        {
            AnswerWithImage r = null;
            try
            {
                var elist = GetTableByDbAccount(dbAccount).GetSugestionQuestionItemOfCustomer(input, contextNumiid, contextCatId)??new List<SmartAnswerMatchInfo>();
                // Answers from every matched rule are pooled and deduplicated before one is picked
                // at random, so a rule with more answers has more chances.
                var alist = elist.SelectMany(i => i.Rule.GetAnswersV3()).Distinct().ToList();
                r = alist.xRandomSelectOneItem();

                //去掉答案中的掌柜回复
                if (r != null)
                {
                    // The prefix is stripped on the result of Clone, so the object taken from the
                    // rule's answer list is not written to through r.
                    r = r.Clone();
                    r.Answer = FixAnswerContentForStoreSeries(r.Answer);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "随机获取一个答案", "SentinelWatingAnswer");
            }

            return r;
        }

        private static void FixAnswerContentForStoreSeries(List<SmartAnswerMatchInfo> a)
        {
            foreach (var item in a)
            {
                item.AnswerWithImg.Answer = FixAnswerContentForStoreSeries(item.AnswerWithImg.Answer);
            }
        }

        public static List<SmartAnswerMatchInfo> GetTestModeAnswersV2(string input, string dbAccount, Dictionary<long, double> contextNumiid = null, Dictionary<long, double> contextCatId = null)
        {

            List<SmartAnswerMatchInfo> r = null;

            try
            {
                r = GetTableByDbAccount(dbAccount).GetTestModeAnswersV2(input, contextNumiid, contextCatId);
                foreach (var item in r.xSafeForEach())
                {
                    if(item.Rule != null)
                    {
                        // Items with a rule get a freshly chosen random answer from it; items
                        // without one keep their existing AnswerWithImg.
                        item.AnswerWithImg = item.Rule.xGetOneRandomAnswer();
                    }
                    item.AnswerWithImg.Answer = FixAnswerContentForStoreSeries(item.AnswerWithImg.Answer);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "GetTestModeAnswersV2", "SentinelWatingAnswer");
            }
            // Null when the table call fails.
            return r;


        }

        private static List<string> FixAnswerContentForStoreSeries(List<string> a)
        {
            return a.Select(i => FixAnswerContentForStoreSeries(i)).ToList();
        }

        internal static string FixAnswerContentForStoreSeries(string a)
        {
            // Removes every occurrence of the configured prefix; a null answer stays null.
            return a?.Replace(AppConfig.StoreSeriesRobotPrixAnswer, "");
        }

        /// <summary>
        /// Sums GetCountInSetSum over every table currently in the dictionary.
        /// </summary>
        public static int GetCountInDictSum()
        {
            int r = 0;
            foreach (var item in _dict)
            {
                r += item.Value.GetCountInSetSum();
            }

            return r;
        }

        

        static CiteTableV2 GetTableByDbAccount(string dbAccount)
        {
            // A lock-free lookup covers the common case where the table already exists.
            var table = _dict.xTryGetValue(dbAccount, null);

            if (table == null)
            {
                lock (_syn4CreateTable)
                {
                    // Checked again inside the lock so two threads that both missed cannot each
                    // create a table for the same account.
                    table = _dict.xTryGetValue(dbAccount, null);
                    if (table == null)
                    {
                        table = new CiteTableV2(dbAccount);
                        _dict[dbAccount] = table;
                    }
                }
            }

            return table;
        }

        /// <summary>
        /// Guards only table creation in GetTableByDbAccount; reads and the other operations do not
        /// take it.
        /// </summary>
        static readonly object _syn4CreateTable = new object();

        internal static List<QasV2> DumpLeftQas(string a)
        {
            // Creates an empty table if the account has none, so the dump never fails for an
            // unknown account.
            var ct = GetTableByDbAccount(a);
            return ct.DumpLeftQas();
        }

        internal static List<QasV2> DumpRightQas(string a)
        {
            var ct = GetTableByDbAccount(a);
            return ct.DumpRightQas();
        }

        internal static void ReInitRuleByDbAccount(string a)
        {
            var ct = GetTableByDbAccount(a);
            // Rebuilds matching data on the existing table with false, unlike ReInitCiteTables,
            // which creates fresh tables and passes true.
            ct.MakeMatchingProcess(false);
        }
    }
}
