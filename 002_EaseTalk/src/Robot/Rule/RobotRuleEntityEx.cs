/*
 * Serves per-account robot rules, which are stored as tree nodes under catalog entries, and looks
 * them up by meaning, catalog path, question pattern or synonym. The static constructor hooks
 * DbHelper.DbRecordChanged. On a rule record change it drops that account's length-wildcard list
 * and raises EvRuleChanged, and the two nested caches listen to that event to clear their own
 * entries. foreachPattern is the shared walk: it reads the account's cached rule list and passes
 * each pattern and rule pair to a callback, and synonym matching, pattern lookup and wildcard
 * filtering are all built on it. Moves, renames and deletes go through one TreeDbAccessor per
 * account.
 */
using ErenLib;
using ErenLib.Extensions;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Common.TreeviewHelper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using EaseTalk.Robot.Rule.Finder;
using EaseTalk.Robot.Synonym;
using EaseTalk.Robot.Rule.Parser;

namespace EaseTalk.Robot.Rule
{
    /// <summary>
    /// Rule lookups for each account, with three caches (rule list, pattern lookups,
    /// length-wildcard patterns) that are dropped whenever a rule record changes.
    /// </summary>
    internal static partial class RobotRuleEntityEx
    {
        /// <summary>
        /// Raised for every changed rule record after the length-wildcard entry is removed; the
        /// nested caches subscribe here to clear their per-account data.
        /// </summary>
        public static event EventHandler<RobotRuleChangedEventArgs> EvRuleChanged;

        /// <summary>
        /// Patterns of each account made only of length-wildcard symbols, filled lazily by
        /// GetLengthWildcardPatterns and removed per account when a rule of that account changes.
        /// </summary>
        private static ConcurrentDictionary<string, List<string>> _lengthWildcardPatterns = new ConcurrentDictionary<string, List<string>>();

        static RobotRuleEntityEx()
        {
            // The hook is attached when the class is first used; before that no cache exists that
            // could go stale.
            DbHelper.DbRecordChanged += onDbRecordChanged;
        }

        private static void onDbRecordChanged(object sender, DbRecordChangedEventArgs e)
        {
            // Records of other entity types are ignored, so only rule records clear caches or
            // raise the event.
            if (e.Entity is RobotRuleEntity)
            {
                RobotRuleEntity rrEntity = e.Entity as RobotRuleEntity;
                // The list is removed before handlers run, so a handler that calls
                // GetLengthWildcardPatterns gets a list rebuilt from current rules.
                removeCache(rrEntity);
                EvRuleChanged?.Invoke(sender, new RobotRuleChangedEventArgs(e));
            }
        }

        private static void removeCache(RobotRuleEntity rrEntity)
        {
            // The whole account entry is dropped rather than edited, so the next read rescans
            // every pattern of that account.
            if (_lengthWildcardPatterns.ContainsKey(rrEntity.DbAccount))
            {
                List<string> plist;
                _lengthWildcardPatterns.TryRemove(rrEntity.DbAccount, out plist);
            }
        }

        private const string RulePathSeperator = ">";

        /// <summary>
        /// Accessors keyed by account and kept for the life of the process, so repeated tree edits
        /// for one account reuse one instance.
        /// </summary>
        private static Dictionary<string, TreeDbAccessor> _accDict = new Dictionary<string, TreeDbAccessor>();
        private static TreeDbAccessor getTreeDbAccessor(string dbAccount)
        {
            return _accDict.xTryGetValueAndCreateIfNotExist(dbAccount, () => new TreeDbAccessor(typeof(RobotRuleCatalogEntity), typeof(RobotRuleEntity), dbAccount));
        }
        private static TreeDbAccessor getTreeDbAccessor(RobotRuleEntity entity)
        {
            return getTreeDbAccessor(entity.DbAccount);
        }

        private static string genRuleCatalogPath(RobotRuleEntity entity)
        {
            TreeDbAccessor tda = getTreeDbAccessor(entity);
            // Each ancestor's Name is followed by the separator: ancestors "Sales" and "Refund"
            // give "Sales>Refund>", and GetRuleCatalogPath then appends the meaning to make
            // "Sales>Refund>Late".
            List<EaseTalkTreeNode> ancestors = tda.ReadAncestorList(entity, false, false);
            if (ancestors == null || ancestors.Count == 0) return "";
            string path = "";
            foreach (EaseTalkTreeNode p in ancestors)
            {
                RobotRuleCatalogEntity rrce = p as RobotRuleCatalogEntity;
                path += rrce.Name + RulePathSeperator;
            }
            return path;
        }

        /// <summary>
        /// 提取匹配替代句式的分类所关联的所有机器人规则
        /// </summary>
        public static Dictionary<string, RobotRuleEntity> GetRuleMatchSynonymCatalog(SynonymEntity synonymEntity)
        {
            Dictionary<string, RobotRuleEntity> dict = new Dictionary<string, RobotRuleEntity>();
            // The synonym content is parsed once and the same wildcard set is reused for every
            // pattern tested below.
            HashSet<WildcardSymbol> wildcards = SynonymContentPatternParser.Parse(synonymEntity.Content, synonymEntity.DbAccount);
            foreachPattern(synonymEntity.DbAccount, (pattern, rule) =>
            {
                // When several rules share one pattern text, only the first rule that matches is
                // kept, so the result holds one rule per distinct pattern.
                if (!dict.ContainsKey(pattern))
                {
                    if (SynonymEntityEx.IsMatch(synonymEntity, pattern, wildcards)) dict[pattern] = rule;
                }
            });
            return dict;
        }

        public static string GetRuleCatalogPath(this RobotRuleEntity entity)
        {
            // A null entity gives null rather than an empty path.
            if (entity == null) return null;
            return genRuleCatalogPath(entity) + entity.Meaning;
        }

        public static bool IsMatch(this RobotRuleEntity entity, ChatContext context)
        {
            return ChatContext.IsMatch(entity);
        }

        public static void ChangeRuleCatalog(this RobotRuleEntity entity, string newCatalogPath)
        {
            TreeDbAccessor tda = getTreeDbAccessor(entity);
            tda.MoveToNewAncestor(entity, newCatalogPath);
        }

        public static void ChangeMeaning(this RobotRuleEntity entity, string newMeaning)
        {
            TreeDbAccessor tda = getTreeDbAccessor(entity);
            tda.SetNewTreeNodeMeaning(entity, newMeaning);
        }

        public static void DeleteRule(this RobotRuleEntity entity)
        {
            TreeDbAccessor tda = getTreeDbAccessor(entity);
            tda.RemoveTreeNoe(entity);
        }

        public static RobotRuleEntity ReadRuleByMeaning(string meaning, string dbAccount = null)
        {
            return FindRuleByMeaning(meaning, dbAccount);
        }

        public static RobotRuleEntity Search(string catalogPath, string dbAccount)
        {
            RobotRuleEntity retVal = null;
            // catalogPath must not be null. Empty segments are dropped, so "A>>B>" splits into "A"
            // and "B", and an empty path skips the loop and returns null.
            string[] arr = catalogPath.Split(new string[] { RulePathSeperator }, StringSplitOptions.RemoveEmptyEntries);
            string meaning = "";
            // Suffixes grow from the end: for "A>B>C" it tries "C", then "B>C", then "A>B>C", and
            // returns the rule for the shortest suffix that equals a Meaning.
            for (int i = arr.Length - 1; i >= 0; i--)
            {
                if(meaning=="")
                {
                    meaning = arr[i];
                }
                else
                {
                    meaning = arr[i] + RulePathSeperator + meaning;
                }
                // Only the ends of the joined suffix are trimmed, so spaces next to inner
                // separators stay part of the compared text.
                meaning = meaning.Trim();
                retVal = FindRuleByMeaning(meaning, dbAccount);
                if (retVal != null) break;
            }
            return retVal;
        }
        public static RobotRuleEntity FindRuleByMeaning(string meaning, string dbAccount)
        {
            // An exact, case-sensitive comparison of the whole Meaning.
            return DbHelper.FindFirst<RobotRuleEntity>(dbAccount, (rule) => rule.Meaning == meaning);
        }

        public static List<RobotRuleEntity> ReadRuleListByDbAccount(string dbAccount)
        {
            return AccountRuleCache.GetRuleList(dbAccount);
        }

        public static void foreachPattern(string dbAccount, Action<string,RobotRuleEntity> callback)
        {
            // Every caller shares the cached list for the account, so the callback sees rules as
            // they stood at the last reload.
            List<RobotRuleEntity> ruleList = ReadRuleListByDbAccount(dbAccount);
            foreach (RobotRuleEntity rule in ruleList)
            {
                List<string> patterns = rule.GetQuestionPatterns();
                foreach (string pattern in patterns)
                {
                    callback(pattern, rule);
                }
            }
        }

        public static RobotRuleEntity ReadRuleByQuestionPattern(string pattern, string dbAccount)
        {
            string filterDbAccount = AccountHelper.GetMemberDbAccount(dbAccount);
            // The pattern is compared against Meaning, and a member-level rule takes precedence
            // over a team-level rule with the same meaning.
            RobotRuleEntity retVal = ReadRuleByMeaning(pattern, filterDbAccount);
            if (retVal != null) return retVal;
            string filterTeamDbaccount = AccountHelper.GetTeamDbAccount(dbAccount);
            retVal = ReadRuleByMeaning(pattern, filterTeamDbaccount);
            return retVal;
        }

        public static HashSet<RobotRuleEntity> FindRuleByPattern(string pattern, string dbAccount)
        {
            // Results are cached per account and pattern, and an empty set is cached as well, so
            // repeated misses do not rescan the rules.
            return PatternRuleCache.GetPatternRuleList(dbAccount, pattern);
        }

        public static List<string> GetLengthWildcardPatterns(string dbAccount)
        {
            // A pattern is kept only when every node with a Symbol is a length wildcard; nodes
            // whose Symbol is null do not disqualify it.
            if (!_lengthWildcardPatterns.ContainsKey(dbAccount))
            {
                List<string> plist = new List<string>();
                foreachPattern(dbAccount, (pattern, rule) =>
                {
                    PatternSymbolGraph graph = PatternSymbolGraph.Parse(pattern, dbAccount);
                    bool isAllLengthWildcardSymbol = true;
                    graph.ForeachSymbol((node) =>
                    {
                        if (node.Symbol != null && !(node.Symbol is LengthWildcardSymbol))
                        {
                            // Once one other symbol is found the answer is settled, and the
                            // callback returns false instead of true.
                            isAllLengthWildcardSymbol = false;
                            return false;
                        }
                        return true;
                    });
                    if (isAllLengthWildcardSymbol) plist.Add(pattern);
                });
                // An empty list is stored too, so an account with no such patterns is not
                // rescanned until a rule changes.
                _lengthWildcardPatterns[dbAccount] = plist;
            }
            return _lengthWildcardPatterns[dbAccount];
        }




        /// <summary>
        /// 机器人规则缓存，能根据新增、改变的项来决定是保留缓存还是清除缓存
        /// </summary>
        private static class AccountRuleCache
        {
            static AccountRuleCache()
            {
                // Subscribes when the cache is first used; changes before that need no handling
                // because nothing is cached yet.
                EvRuleChanged += onRuleChanged;
            }

            private static void onRuleChanged(object sender, RobotRuleChangedEventArgs e)
            {
                RobotRuleEntity rre = e.Entity;
                // Accounts whose rules were never read have no entry and are left alone.
                if (!_cache.ContainsKey(rre.DbAccount)) return;
                // The cached list is dropped so that added, changed and deleted rules are all
                // picked up when it is next read.
                _cache.Remove(rre.DbAccount);
            }

            private static Dictionary<string, List<RobotRuleEntity>> _cache = new Dictionary<string, List<RobotRuleEntity>>();

            public static List<RobotRuleEntity> GetRuleList(string dbAccount)
            {
                // Loads lazily on the first read for an account, and every caller then gets the
                // same list instance until the next rule change for it.
                if (!_cache.ContainsKey(dbAccount))
                {
                    // ConvertAll stores a separate list from the one the database returns.
                    _cache[dbAccount] = DbHelper.Read<RobotRuleEntity>(dbAccount)?.ConvertAll((x) => x);
                }
                return _cache[dbAccount];
            }
        }

        /// <summary>
        /// 模式匹配缓存，能根据新增、改变的项来决定是保留缓存还是清除缓存
        /// </summary>
        private static class PatternRuleCache
        {
            static PatternRuleCache()
            {
                EvRuleChanged += onRuleChanged;
            }

            private static void onRuleChanged(object sender, RobotRuleChangedEventArgs e)
            {
                if (_cache.ContainsKey(e.Entity.DbAccount))
                {
                    // The account keeps its key but gets an empty map, which drops all pattern
                    // entries at once; accounts never queried are not added.
                    _cache[e.Entity.DbAccount] = new Dictionary<string, HashSet<RobotRuleEntity>>();
                }
            }

            private static Dictionary<string, Dictionary<string, HashSet<RobotRuleEntity>>> _cache = new Dictionary<string, Dictionary<string, HashSet<RobotRuleEntity>>>();

            public static HashSet<RobotRuleEntity> GetPatternRuleList(string dbAccount, string pattern)
            {
                HashSet<RobotRuleEntity> hashset = getFromCache(dbAccount, pattern);
                // A null means no entry, which is different from a cached empty set, since
                // getFromDb always returns a set.
                if (hashset == null)
                {
                    hashset = getFromDb(dbAccount, pattern);
                    setCache(hashset, dbAccount, pattern);
                }
                return hashset;
            }
            private static void setCache(HashSet<RobotRuleEntity> hashset, string dbAccount, string pattern)
            {
                if (!_cache.ContainsKey(dbAccount))
                {
                    _cache[dbAccount] = new Dictionary<string, HashSet<RobotRuleEntity>>();
                }
                // Overwrites any earlier set for the same account and pattern.
                _cache[dbAccount][pattern] = hashset;
            }
            private static HashSet<RobotRuleEntity> getFromDb(string dbAccount, string pattern)
            {
                HashSet<RobotRuleEntity> rtset = new HashSet<RobotRuleEntity>();
                foreachPattern(dbAccount, (p, rule) =>
                {
                    // Exact string equality. A rule that lists the same pattern twice is added
                    // only once, because the result is a HashSet.
                    if (p == pattern)
                    {
                        rtset.Add(rule);
                    }
                });
                return rtset;
            }
            private static HashSet<RobotRuleEntity> getFromCache(string dbAccount, string pattern)
            {
                HashSet<RobotRuleEntity> rset = null;
                // Both levels are checked, because an account map can exist without the requested
                // pattern.
                if (_cache.ContainsKey(dbAccount) && _cache[dbAccount].ContainsKey(pattern))
                {
                    rset = _cache[dbAccount][pattern];
                }
                return rset;
            }
        }
    }
}
