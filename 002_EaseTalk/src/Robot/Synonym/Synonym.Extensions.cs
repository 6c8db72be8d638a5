/*
 * Keeps per-account caches of synonym entities so text matching avoids re-reading and re-parsing
 * the database each time. A database save raises EvSynonymChanged only when a synonym is added or
 * deleted, or its Meaning or Content changes. The three nested caches each subscribe to that event
 * in their static constructors. WordCache maps every parsed word and meaning to the synonyms that
 * own it. QuestionSynonymCache holds the synonyms that pass CanAddToRule. ContentWordsCache
 * memoizes each entity's parsed words, exclusion words and CSV form. Matching helpers combine
 * these caches: GetMatchedSynonyms looks up a word and then drops synonyms whose exclusion words
 * cover that word's position in the text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using ErenLib.Extensions;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.Windows;
using EaseTalk.Robot.Rule;
using EaseTalk.Robot.Rule.Parser;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Synonym
{
    public static partial class SynonymEntityEx
    {
        /// <summary>
        /// Serializes EnsureCachesLoaded so that concurrent callers cannot fill the three caches
        /// for the same account at the same time.
        /// </summary>
        private static object _initSynObj = new object();

        /// <summary>
        /// These regex patterns are unanchored, so FixLengthSynonymPattern also matches the first
        /// part of text such as "*:2,5" or "*:3,"; each \d matches a single digit only.
        /// </summary>
        private const string FixLengthSynonymPattern = "\\*\\:\\d";
        private const string NotLessThanSynonymPattern = "\\*\\:\\d,";
        private const string NotMoreThanSynonymPattern = "\\*\\:,\\d";
        private const string RangeLengthSynonymPattern = "\\*\\:\\d,\\d";

        [MethodImpl(MethodImplOptions.NoInlining)]
        static SynonymEntityEx()
        {
            // Every database save is routed through OnDbRecordChanged, which narrows it to synonym
            // changes before the caches hear about it.
            DbHelper.EvSaveRecord += OnDbRecordChanged;
        }

        #region SynonymEntity 部分
        /// <summary>
        /// 加载账户的同义词缓存
        /// </summary>
        /// <param name="dbAccount"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EnsureCachesLoaded(string dbAccount)
        {
            // QuestionSynonymCache is filled before ContentWordsCache because
            // ContentWordsCache.EnsureLoaded reads the question synonyms to decide which entities
            // to pre-parse.
            lock (_initSynObj)
            {
                WordCache.EnsureLoaded(dbAccount);
                QuestionSynonymCache.EnsureLoaded(dbAccount);
                ContentWordsCache.EnsureLoaded(dbAccount);
            }
        }

        /// <summary>
        /// 新建同义词，调出编辑窗口
        /// </summary>
        /// <param name="account">账户</param>
        /// <param name="content">同义词内容</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CreateSynonym(string account, string content)
        {

            // If a rule manager window for the same shop is already open, creation is handed to it
            // and no separate editor is opened.
            WndRobotRuleManager rule = EtWindow.FindSameShopWindow<WndRobotRuleManager>(account);
            if (rule != null)
            {
                rule.CreateSynonym(content);
                return;
            }

            var dbAccount = AccountHelper.ToPubDbAccountThatReferTo(account);
            var acc = new SynonymDbAccessor(dbAccount);
            // The new synonym is parented under the accessor's root node and is only appended if
            // the editor returns a non-null result; a cancelled edit passes null.
            WndSynonymEditor.CreateNew(acc.Root.EntityId, dbAccount, account, null, content, x =>
            {
                if (x != null)
                {
                    acc.HandleNodeAppendAddRm(x, acc.Root.EntityId);
                }
            });
        }

        /// <summary>
        /// 编辑同义词，弹出编辑窗口
        /// </summary>
        /// <param name="account"></param>
        /// <param name="synonym"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EditSynonym(string account, SynonymEntity synonym)
        {
            // An editing request goes to the open rule manager window first, the same way
            // CreateSynonym does.
            WndRobotRuleManager rule = EtWindow.FindSameShopWindow<WndRobotRuleManager>(account);
            if (rule != null)
            {
                rule.EditSynonym(synonym);
                return;
            }

            var dba = AccountHelper.ToPubDbAccountThatReferTo(account);
            // Saving happens only when the editor callback receives a non-null entity, through a
            // fresh accessor on the resolved public database account.
            WndSynonymEditor.Edit(synonym, null, dba, account, a =>
            {
                if (a != null)
                {
                    var acc = new SynonymDbAccessor(dba);
                    acc.SaveEntitiesToSql(a);
                }
            });
        }

        /// <summary>
        /// 遍历所有的同义词
        /// </summary>
        /// <param name="act"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ForEachSynonym(Action<SynonymEntity> act)
        {
            // No account is passed here, so the callback receives whatever records
            // DbHelper.DoForAllRecordSp enumerates.
            DbHelper.DoForAllRecordSp(act);
        }

        /// <summary>
        /// 获取同义词的内容
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetWordsCsv(this SynonymEntity a)
        {
            return ContentWordsCache.GetWordsCsv(a);
        }

        /// <summary>
        /// 如果是元同义词，则返回原内容，否则返回解析后的内容
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDisplayContent(this SynonymEntity a)
        {
            // Meta synonyms have no cached parse (GetData returns null for them), so their raw
            // Content is shown instead of the empty CSV.
            if (a.IsMetaSynonym())
            {
                return a.Content;
            }
            else
            {
                return a.GetWordsCsv();
            }
        }

        /// <summary>
        /// 获取同义词内容解析出的词列表
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> GetWords(this SynonymEntity a)
        {
            return ContentWordsCache.GetWords(a);
        }

        /// <summary>
        /// 是否包含该词
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsMatch(this SynonymEntity a, string b, HashSet<WildcardSymbol> c)
        {
            // Matching is by substring: with words ["hi","hello"], the text "say hello" matches
            // because it contains "hello". The wildcard symbols are tried only after no word has
            // matched.
            var strs = GetWords(a);
            foreach (var s in strs)
            {
                if (b.Contains(s))
                {
                    return true;
                }
            }
            foreach (var c1 in c)
            {
                if (c1.IsFoundIn(b))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取递归的同义词解释集合（用于匹配解释之后的同义词，这样就可以嵌套同义词）
        /// </summary>
        /// <param name="a"></param>
        /// <param name="withow">是否包含自身</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HashSet<SynonymEntity> GetNestingSynonyms(SynonymEntity a, bool withow = true)
        {
            // The starting synonym is seeded into the set before recursion, so a cycle of synonyms
            // that refer back to it stops instead of recursing forever.
            var rtset = new HashSet<SynonymEntity>();
            rtset.Add(a);
            CollectNestingSynonyms(a, rtset);
            // The starting synonym is removed only at the end, so that it still guards the
            // recursion while the set is being built.
            if (!withow) rtset.Remove(a);
            return rtset;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CollectNestingSynonyms(SynonymEntity a, HashSet<SynonymEntity> rtset)
        {
            // Each round scans every synonym. A synonym x joins the set when
            // x.IsContentContainsTheSynonym(a) is true, and the search then recurses from x, so
            // chains a←x←y are all collected. The cost grows with the depth of nesting times the
            // total synonym count.
            ForEachSynonym(x =>
            {
                if (!rtset.Contains(x))
                {
                    if (x.IsContentContainsTheSynonym(a))
                    {
                        rtset.Add(x);
                        CollectNestingSynonyms(x, rtset);
                    }
                }
            });
        }

        /// <summary>
        /// 同义词是否可以添加到规则中
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CanAddToRule(this SynonymEntity a)
        {
            // The expression reduces to: type is Meaning, QuestionSynonym, NomalSynonym or
            // Wildcards. Any other type returns false.
            return !(
                   a.SynonymType != EaseTalkClientServerShare.Entity.SynonymEntity.SynonymTypeEnum.Meaning
                && a.SynonymType != EaseTalkClientServerShare.Entity.SynonymEntity.SynonymTypeEnum.QuestionSynonym
                && a.SynonymType != EaseTalkClientServerShare.Entity.SynonymEntity.SynonymTypeEnum.NomalSynonym
                   ) || a.SynonymType == EaseTalkClientServerShare.Entity.SynonymEntity.SynonymTypeEnum.Wildcards;

        }

        /// <summary>
        /// 是否有通配符同义词存在
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasWildcardSynonym(string a)
        {
            var sets = GetQuestionSynonyms(a);
            // The check runs on the cached rule-eligible set for account a, not on the database.
            return sets?.FirstOrDefault(x => x.SynonymType == SynonymEntity.SynonymTypeEnum.Wildcards) != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> GetExceptWords(this SynonymEntity a)
        {
            return ContentWordsCache.GetExceptWords(a);
        }
        #endregion

        #region 同义词变更响应
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnDbRecordChanged(object a, DbRecordChangedEventArgs b)
        {
            // Changes to non-synonym records are ignored. For New and Delete the event fires
            // without reading PreState, because the || short-circuits before the Meaning and
            // Content comparisons.
            if (b.Entity is SynonymEntity)
            {
                var x = b.Entity as SynonymEntity;
                var y = b.PreState as SynonymEntity;
                // An edit that leaves both Meaning and Content unchanged raises no event, so the
                // caches keep their data.
                if (b.ChangedType == EntityChangedType.New
             || b.ChangedType == EntityChangedType.Delete
             || x.Meaning != y.Meaning
             || x.Content != y.Content)
                {
                    EvSynonymChanged?.Invoke(a, new SynonymChangedEventArgs(b));
                }
            }
        }

        /// <summary>
        /// Raised with the original DbHelper sender. The three cache classes subscribe in their
        /// static constructors, so each one only listens after it is first used.
        /// </summary>
        public static event EventHandler<SynonymChangedEventArgs> EvSynonymChanged;


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void NormalizeSynonyms(string dbAccount)
        {
            var sets = DbHelper.GetAllRecord<SynonymEntity>(dbAccount);
            foreach (var s in sets)
            {
                // Both fields of every record for the account are rewritten by the same extension,
                // then all the records are saved in one batch.
                s.Content = s.Content.xToBanJiaoAndRemoveCharThatAsciiValueLessThan33AndToLower();
                s.Meaning = s.Meaning.xToBanJiaoAndRemoveCharThatAsciiValueLessThan33AndToLower();
            }
            EaseTalkEntityBase[] es = sets.ToArray();
            // The records are converted to the base entity type because SaveRecords is called with
            // an EaseTalkEntityBase array.
            DbHelper.SaveRecords(es);
        }
        #endregion

        #region Synonym 部分
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ExistsMeaning(string meaning, string dbAccount)
        {
            // FindByMeaning normalizes again. That is harmless, because each replacement value
            // matches none of the patterns below, so a second pass leaves it unchanged.
            meaning = NormalizeMeaning(meaning);
            return FindByMeaning(meaning, dbAccount) != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SynonymEntity FindByMeaning(string meaning, string dbAccount)
        {
            meaning = NormalizeMeaning(meaning);
            return DbHelper.FindFirst<SynonymEntity>(dbAccount, x => x.Meaning == meaning);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string NormalizeMeaning(string meaning)
        {
            // 相关路由格式替换
            if (meaning != null && meaning.StartsWith("~:"))
            {
                // Only "~:" route meanings that are not wildcard meanings are rewritten; null and
                // all other strings are returned as given.
                if (!WildcardSymbol.IsWildcardMeaning(meaning))
                {
                    // The patterns are checked in order and the first match wins. They are
                    // unanchored at the end, so, for example, "~: 选项设置xyz" still becomes
                    // "~:主窗口项设置".
                    if (Regex.Match(meaning, "~:\\s*(高级)查询").Success)
                    {
                        meaning = "~:高级路由设置";
                    }
                    else if (Regex.Match(meaning, "~:\\s*选项设置").Success)
                    {
                        meaning = "~:主窗口项设置";
                    }
                    else if (Regex.Match(meaning, "~:\\s*(客服工作台)提示").Success)
                    {
                        meaning = "~:启用客服工作台决策提示";
                    }
                    else if (Regex.Match(meaning, "~:\\s*生成订单").Success)
                    {
                        meaning = "~:创建订单";
                    }
                    else if (Regex.Match(meaning, "~:\\s*(发起)退款").Success)
                    {
                        meaning = "~:订单退款";
                    }
                }
            }
            return meaning;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ConcurrentBag<SynonymEntity> GetQuestionSynonyms(string a)
        {
            return QuestionSynonymCache.GetSynonyms(a);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<SynonymEntity> GetMatchedSynonyms(string word, string commonText, int k, int n, string dbAccount)
        {
            // Returns an empty list when no synonym has this word or meaning, so the loop below
            // simply does nothing.
            var sets = WordCache.GetSynonyms(word, dbAccount);
            var rt = new List<SynonymEntity>();
            foreach (var s in sets)
            {
                // k and n give the word's start index and length in commonText; a synonym is
                // dropped when one of its exclusion words spans that position.
                if (!IsExcluded(s, word, commonText, k, n))
                {
                    rt.Add(s);
                }
            }
            return rt;
        }

        /// <summary>
        /// 该词在文本中的位置是否被同义词的排除词覆盖
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsExcluded(SynonymEntity synonym, string word, string text, int index, int length)
        {
            // Synonyms with no exclusion words are never excluded.
            var exceptWords = GetExceptWords(synonym);
            if (exceptWords.xIsNullOrEmpty()) return false;
            foreach (var exceptWord in exceptWords)
            {
                // The Contains check skips exclusion words that could not overlap this word before
                // the costlier position scan is done.
                if (exceptWord.Contains(word) && IsWordCoveredBy(exceptWord, word, text, index, length))
                {
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsWordCoveredBy(string exceptWord, string word, string text, int index, int length)
        {
            // index and length must lie within text, otherwise Substring throws.
            if (word.Length != length || word != text.Substring(index, length))
            {
                // When the span at index differs from word, word is spliced in place of that span,
                // so exclusion words are tested against the word rather than the text's original
                // characters.
                text = text.Substring(0, index) + word + text.Substring(index + length);
            }
            var end = index + length;
            // Example: text "不是很好", word "很好", index 2, length 2, exceptWord "不是很好". The first hit
            // is at pos 0, which is ≤ 2, and 0+4 ≥ 4, so the word counts as covered.
            var pos = text.IndexOf(exceptWord, 0);
            // Occurrences that start after index cannot cover the word's start, so the scan stops
            // there. It steps by one character so that overlapping occurrences are also tried.
            while (pos >= 0 && pos <= index)
            {
                if (pos + exceptWord.Length >= end) return true;
                pos = text.IndexOf(exceptWord, pos + 1);
            }
            return false;
        }

        private class WordCache
        {
            /// <summary>
            /// The outer key is the database account. The inner key is a parsed word or a Meaning,
            /// mapped to the synonyms that have it.
            /// </summary>
            private static ConcurrentDictionary<string, ConcurrentDictionary<string, List<SynonymEntity>>> _dict
                    = new ConcurrentDictionary<string, ConcurrentDictionary<string, List<SynonymEntity>>>();

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static List<SynonymEntity> GetSynonyms(string a, string dbAccount)
            {
                GetWordDict(dbAccount).TryGetValue(a, out var sets);
                return sets ?? new List<SynonymEntity>();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void EnsureLoaded(string a)
            {
                // This check-then-build is not atomic. Two threads may both build, and TryAdd
                // keeps whichever dictionary arrives first.
                if (!_dict.ContainsKey(a))
                {
                    var ndict = new ConcurrentDictionary<string, List<SynonymEntity>>();
                    var alls = DbHelper.GetAllRecord<SynonymEntity>(a);
                    foreach (var all in alls)
                    {
                        // The parsed list is copied because GetWords returns the list cached in
                        // ContentWordsCache; appending Meaning to it directly would change the
                        // cached words and their CSV.
                        var strs = new List<string>(all.GetWords());
                        strs.Add(all.Meaning);
                        foreach (var str in strs)
                        {
                            // The Contains check keeps a synonym from being listed twice when its
                            // Meaning equals one of its own words.
                            if (!ndict.ContainsKey(str)) ndict[str] = new List<SynonymEntity>();
                            var nset = ndict[str];
                            if (!nset.Contains(all)) nset.Add(all);
                        }
                    }

                    _dict.TryAdd(a, ndict);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            static WordCache()
            {
                _dict = new ConcurrentDictionary<string, ConcurrentDictionary<string, List<SynonymEntity>>>();
                // Any synonym change drops the whole per-account dictionary. The next GetSynonyms
                // call rebuilds it through GetWordDict and EnsureLoaded.
                SynonymEntityEx.EvSynonymChanged += SynonymEntityEx_EvSynonymChanged;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static void SynonymEntityEx_EvSynonymChanged(object sender, SynonymChangedEventArgs e)
            {
                // Despite the variable name, the key used here is the changed entity's database
                // account.
                var meaning = e.Entity.DbAccount;
                if (_dict.ContainsKey(meaning))
                {
                    _dict.xTryRemove(meaning);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static ConcurrentDictionary<string, List<SynonymEntity>> GetWordDict(string a)
            {
                EnsureLoaded(a);
                return _dict.xTryGetValue(a);
            }
        }
        private class QuestionSynonymCache
        {
            private static ConcurrentDictionary<string, ConcurrentBag<SynonymEntity>> _dict
           = new ConcurrentDictionary<string, ConcurrentBag<SynonymEntity>>();

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static ConcurrentBag<SynonymEntity> GetSynonyms(string a)
            {
                EnsureLoaded(a);
                // EnsureLoaded guarantees the key exists, so the indexer does not throw on the
                // first request for an account.
                return _dict[a];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void EnsureLoaded(string a)
            {
                if (!_dict.ContainsKey(a))
                {
                    // Only synonyms that pass CanAddToRule are stored, which is why
                    // HasWildcardSynonym can search this bag.
                    _dict[a] = new ConcurrentBag<SynonymEntity>(DbHelper.GetAllRecord<SynonymEntity>(a, x => x.CanAddToRule()));
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            static QuestionSynonymCache()
            {
                _dict = new ConcurrentDictionary<string, ConcurrentBag<SynonymEntity>>();
                SynonymEntityEx.EvSynonymChanged += SynonymEntityEx_EvSynonymChanged;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static void SynonymEntityEx_EvSynonymChanged(object sender, SynonymChangedEventArgs e)
            {
                var ent = e.Entity;
                if (_dict.ContainsKey(ent.DbAccount))
                {
                    var sets = _dict[ent.DbAccount];
                    // Any entry with the same EntityId is filtered out through xRemoveAll. The
                    // entity is then re-added only if it is not deleted and still passes
                    // CanAddToRule, which keeps at most one copy per id.
                    sets = sets.xRemoveAll(a => a.EntityId == ent.EntityId);
                    if (!ent.IsDeleted && ent.CanAddToRule()) sets.Add(ent);
                }
            }
        }





        private static class ContentWordsCache
        {
            /// <summary>
            /// The key is the entity itself, and every access goes through lock (_dict) because
            /// Dictionary is not thread-safe.
            /// </summary>
            private static Dictionary<SynonymEntity, Data> _dict = new Dictionary<SynonymEntity, Data>();

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void EnsureLoaded(string a)
            {
                // This warms the parse cache for every rule-eligible synonym of the account; meta
                // synonyms are skipped inside GetData.
                var sets = QuestionSynonymCache.GetSynonyms(a);
                foreach (var set in sets)
                {
                    GetData(set);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static List<string> GetWords(SynonymEntity a)
            {
                var data = GetData(a);
                return data == null ? new List<string>() : data.Words;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static List<string> GetExceptWords(SynonymEntity a)
            {
                var data = GetData(a);
                return data == null ? new List<string>() : data.ExceptWords;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static string GetWordsCsv(SynonymEntity a)
            {
                var data = GetData(a);
                return data == null ? "" : data.WordCsv;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            static ContentWordsCache()
            {
                _dict = new Dictionary<SynonymEntity, Data>();
                SynonymEntityEx.EvSynonymChanged += SynonymEntityEx_EvSynonymChanged;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static void SynonymEntityEx_EvSynonymChanged(object sender, SynonymChangedEventArgs e)
            {
                var x = e.Entity;
                // 内容有变化时，移除相关同义词的缓存
                lock (_dict)
                {
                    // Cached entries are invalidated only when the entity has no entry, or when
                    // its cached content differs from the changed entity's content. Invalidation
                    // then also removes the synonyms related to it, whose parsed words may embed
                    // this one.
                    if (!_dict.ContainsKey(x) || _dict[x].Content != x.Content)
                    {
                        RemoveRelated(x);
                    }
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static void RemoveRelated(SynonymEntity a)
            {
                // The call runs while the caller holds the lock, so lookups cannot observe a
                // half-cleared dictionary.
                var sets = SynonymContentPatternParser.LoadRelatedSynonyms(a, true);
                foreach (var set in sets)
                {
                    _dict.Remove(set);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static Data GetData(SynonymEntity a)
            {
                // Meta synonyms are never parsed, so the public getters turn this null into an
                // empty list or "".
                if (a.IsMetaSynonym()) return null;
                lock (_dict)
                {
                    // Staleness is checked lazily by comparing the stored Content snapshot with
                    // the entity's current Content. An edit made in place is therefore re-parsed
                    // on the next read, even without an event.
                    if (!_dict.ContainsKey(a) || _dict[a].Content != a.Content)
                    {
                        var sets = ParseWords(a, out var exceptStrs);
                        _dict[a] = new Data(a.Content, sets, exceptStrs);
                    }
                    return _dict[a];
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static List<string> ParseWords(SynonymEntity a, out List<string> exceptStrs)
            {
                exceptStrs = new List<string>();
                if (a.IsMetaSynonym())
                {
                    return new List<string>();
                }
                else
                {
                    // Parsing expands nested synonym references against the same account and fills
                    // the exclusion word list through the out parameter.
                    var rt = SynonymContentPatternParser.ReplaceWithSynonyms(a.Content, a.DbAccount, out exceptStrs);
                    return rt;
                }
            }
            /// <summary>
            /// Holds one parse result. A changed content produces a new Data instead of mutating
            /// this one, so its lists and CSV stay consistent with Content.
            /// </summary>
            private class Data
            {
                /// <summary>
                /// 对应的同义词内容
                /// </summary>
                public string Content { get; private set; }
                public List<string> Words { get; private set; }
                public List<string> ExceptWords { get; private set; }
                private string _wordStr;

                [MethodImpl(MethodImplOptions.NoInlining)]
                public Data(string a, List<string> b, List<string> c)
                {
                    _wordStr = null;
                    // 设置内容
                    this.Content = a;


                    this.Words = b;
                    this.ExceptWords = c;
                }
                public string WordCsv
                {
                    [MethodImpl(MethodImplOptions.NoInlining)]
                    get
                    {
                        // The CSV is built on first access and memoized. This is valid only as
                        // long as the Words list is never mutated afterwards.
                        if (_wordStr == null)
                        {
                            _wordStr = Words.xToCsvStringWithoutEscape();
                        }
                        return _wordStr;
                    }
                }
            }
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test()
        {

        }
    }
}
