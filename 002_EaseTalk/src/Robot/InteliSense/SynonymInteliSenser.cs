/*
 * Supplies autocomplete suggestions for synonym entities for each database account, in two
 * directions: forward lookups by meaning text and reverse lookups by replied text. The static
 * entry points lazily create one forward and one reverse provider per account under the synobj
 * lock, then query that provider after the lock is released. Each provider memoizes its result
 * lists in its own cache, keyed by input and extra text. Ranking uses last-use timestamps from
 * SynonymUseRecorder, and a synonym-change notification drops both providers of the affected
 * account.
 */
using System.Linq;

namespace EaseTalk.Robot.InteliSense
{
    public class SynonymInteliSenser
    {
        #region 同义词使用记录器（记录最后一次使用每个同义词的时间戳）
        /// <summary>
        /// Keeps a map from entity id to the timestamp of its last use, held in a SeriableObject
        /// whose Data is the dictionary and whose IsDirty flag is raised after each write.
        /// </summary>
        private static class SynonymUseRecorder
        {
            private static ErenLib.FileSerializer.SeriableObject<System.Collections.Generic.Dictionary<string, long>> _s = null;

            static SynonymUseRecorder()
            {
                // The store starts as an empty dictionary through the factory lambda; the file
                // name comes from a lookup call.
                _s = new ErenLib.FileSerializer.SeriableObject<System.Collections.Generic.Dictionary<string, long>>(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(0x779E2), () => new System.Collections.Generic.Dictionary<string, long>(), true, true, true);
            }

            //记录一次同义词的使用
            public static void MarkUse(EaseTalkClientServerShare.Entity.SynonymEntity entity)
            {
                // A null entity is ignored, so nothing is recorded and IsDirty stays unchanged.
                if (entity != null)
                {
                    _s.Data[entity.EntityId] = EaseTalk.Net.Core.ClientTimestamp.RecordTimestampGmt;
                    _s.IsDirty = true;
                }
            }

            //获取最后一次使用同义词的时间戳
            public static long GetLastUseTimestamp(string entityId)
            {
                // Ids never marked return 0, so in the descending recency sorts they come after
                // any entity with a larger recorded timestamp.
                if (_s.Data.ContainsKey(entityId)) return _s.Data[entityId];
                return 0;
            }
        }
        #endregion

        /// <summary>
        /// Guards both provider dictionaries below; every add, remove and lookup on them in this
        /// class's public paths runs while holding it.
        /// </summary>
        private static object synobj = new object();//_synonymInteliSenseProviderDict的锁
        private static System.Collections.Generic.Dictionary<string, SynonymInteliSenseProvider> _synonymInteliSenseProviderDict = new System.Collections.Generic.Dictionary<string, SynonymInteliSenseProvider>();
        private static System.Collections.Generic.Dictionary<string, ReverseSynonymInteliSenseProvider> _reverseSynonymInteliSenseProviderDict = new System.Collections.Generic.Dictionary<string, ReverseSynonymInteliSenseProvider>();

        static SynonymInteliSenser()
        {
            // Registered once for the whole class, so any synonym change for an account discards
            // that account's providers and their caches.
            EaseTalk.Robot.Synonym.SynonymEntityEx.SubscribeSynonymChanged(OnSynonymChanged);
        }

        private static void OnSynonymChanged(object sender, EaseTalk.Robot.Synonym.SynonymChangedEventArgs e)
        {
            // The account comes from the changed entity; only that account's providers are
            // removed, and others keep their caches.
            string dbAccount = e.Entity.DbAccount;
            lock (synobj)
            {
                if (_synonymInteliSenseProviderDict.ContainsKey(dbAccount))
                {
                    // Removing the providers, instead of clearing them, makes the next
                    // GetInteliSense or GetReverseInteliSense build new ones with empty caches
                    // through EnsureProviders.
                    _synonymInteliSenseProviderDict.Remove(dbAccount);
                }
                if (_reverseSynonymInteliSenseProviderDict.ContainsKey(dbAccount))
                {
                    _reverseSynonymInteliSenseProviderDict.Remove(dbAccount);
                }
            }
        }

        //标记使用同义词
        public static void MarkUse(EaseTalkClientServerShare.Entity.SynonymEntity entity, string dbAccount)
        {
            // The timestamp is written first, so lists rebuilt after the cache eviction below are
            // already sorted with the new recency.
            SynonymUseRecorder.MarkUse(entity);
            lock (synobj)
            {
                if (_synonymInteliSenseProviderDict.ContainsKey(dbAccount))
                {
                    // Cached lists that contain this entity are dropped because their order
                    // depends on the old timestamp; lists without it stay cached.
                    _synonymInteliSenseProviderDict[dbAccount].RemoveCachedSynonym(entity);
                }
                if (_reverseSynonymInteliSenseProviderDict.ContainsKey(dbAccount))
                {
                    _reverseSynonymInteliSenseProviderDict[dbAccount].RemoveCachedSynonym(entity);
                }
            }
        }
        //反向同义词智能感知
        //参数extraText是要查找同义词词条的原始文字
        public static System.Collections.Generic.List<ErenLib.Wpf.InteliSense.InteliSenseData> GetReverseInteliSense(string input, string extraText, string dbAccount)
        {
            ReverseSynonymInteliSenseProvider provider;
            lock (synobj)
            {
                // EnsureProviders takes synobj again; C# locks are re-entrant, so the nested lock
                // on the same thread does not block.
                EnsureProviders(dbAccount);
                provider = _reverseSynonymInteliSenseProviderDict[dbAccount];
            }
            // The query runs after the lock is released, so only the dictionary access is
            // serialized by synobj.
            return provider.GetInteliSenseDatas(input, extraText);
        }
        public static void EnsureProviders(string dbAccount)
        {
            // An unlocked first check skips locking when both providers already exist; the check
            // is repeated per dictionary inside the lock, so only the missing provider is created.
            if (!_synonymInteliSenseProviderDict.ContainsKey(dbAccount) || !_reverseSynonymInteliSenseProviderDict.ContainsKey(dbAccount))
            {
                lock (synobj)
                {
                    if (!_synonymInteliSenseProviderDict.ContainsKey(dbAccount))
                    {
                        _synonymInteliSenseProviderDict[dbAccount] = new SynonymInteliSenseProvider(dbAccount);
                    }
                    if (!_reverseSynonymInteliSenseProviderDict.ContainsKey(dbAccount))
                    {
                        _reverseSynonymInteliSenseProviderDict[dbAccount] = new ReverseSynonymInteliSenseProvider(dbAccount);
                    }
                }
            }
        }
        public static System.Collections.Generic.List<ErenLib.Wpf.InteliSense.InteliSenseData> GetInteliSense(string text, string dbAccount)
        {
            // The text is normalized the same way as meanings before it is used as a cache key and
            // search string, and the forward query always passes an empty extraText.
            text = EaseTalk.Robot.Synonym.SynonymEntityEx.NormalizeMeaning(text);
            SynonymInteliSenseProvider provider;
            lock (synobj)
            {
                EnsureProviders(dbAccount);
                provider = _synonymInteliSenseProviderDict[dbAccount];
            }
            return provider.GetInteliSenseDatas(text, "");
        }

        #region 同义词感知器
        /// <summary>
        /// Base for both directions: it memoizes CreateInteliSenseDatas results per input and
        /// extra-text pair and lets a single entity's cached lists be evicted.
        /// </summary>
        private abstract class InteliSenseProvider
        {
            private ErenLib.Collection.Cache<string, System.Collections.Generic.List<ErenLib.Wpf.InteliSense.InteliSenseData>> _cache = new ErenLib.Collection.Cache<string, System.Collections.Generic.List<ErenLib.Wpf.InteliSense.InteliSenseData>>(20, 0, null);

            public InteliSenseProvider()
            {
                EaseTalk.Robot.Synonym.SynonymEntityEx.SubscribeSynonymChanged(OnSynonymChanged);
            }
            /// <summary>
            /// Handler wired only by the parameterless constructor; when called, it clears the
            /// whole cache, but only for changes to entities of this provider's account.
            /// </summary>
            private void OnSynonymChanged(object sender, EaseTalk.Robot.Synonym.SynonymChangedEventArgs e)
            {
                var pse = e.Entity;
                if (pse != null && pse.DbAccount == DbAccount)
                {
                    _cache.Clear();
                }
            }

            public string DbAccount;

            public InteliSenseProvider(string dbAccount)
            {
                DbAccount = dbAccount;
            }

            public System.Collections.Generic.List<ErenLib.Wpf.InteliSense.InteliSenseData> GetInteliSenseDatas(string input, string extraText)
            {
                // The key joins input and extraText with a separator string from a lookup call, so
                // a repeated pair returns the stored list object itself instead of a rebuilt one.
                var textKey = input + vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(0x77A0A) + extraText;
                if (!_cache.ContainsKey(textKey))
                {
                    _cache[textKey] = CreateInteliSenseDatas(input, extraText);
                }
                return _cache[textKey];
            }

            protected abstract System.Collections.Generic.List<ErenLib.Wpf.InteliSense.InteliSenseData> CreateInteliSenseDatas(string input, string extraText);

            public void RemoveCachedSynonym(EaseTalkClientServerShare.Entity.SynonymEntity entity)
            {
                // The predicate is true for any cached list holding an item whose Tag is a
                // SynonymEntity with the same EntityId; matching is by id, not by object
                // reference.
                _cache.RemoveItems((list) =>
                {
                    bool ret = false;
                    foreach (var v in list)
                    {
                        var tag = v.Tag as EaseTalkClientServerShare.Entity.SynonymEntity;
                        if (tag != null && tag.EntityId == entity.EntityId)//如果缓存列表中包含指定的同义词
                        {
                            ret = true;
                            break;
                        }
                    }
                    return ret;
                });//则将其删除
            }
        }

        //正向同义词智能感知
        private class SynonymInteliSenseProvider : InteliSenseProvider
        {
            public SynonymInteliSenseProvider(string dbAccount) : base(dbAccount)
            {
            }

            protected override System.Collections.Generic.List<ErenLib.Wpf.InteliSense.InteliSenseData> CreateInteliSenseDatas(string input, string extraText)
            {
                // Input and extra text are joined before trimming; an empty result skips the
                // search and returns an empty list.
                var text = (input + extraText).Trim();
                var synonymEntities = new System.Collections.Generic.List<EaseTalkClientServerShare.Entity.SynonymEntity>();
                if (text != "")
                {
                    synonymEntities = FindSynonyms(text);
                }

                // Entities are ordered by where text first occurs in their Meaning, earliest
                // first, and ties go to the most recently used. For example, for text "ab",
                // Meaning "abc" (index 0) sorts before "xab" (index 1).
                synonymEntities.Sort((x, y) =>
                {
                    var ipix = SynonymUseRecorder.GetLastUseTimestamp(x.EntityId);
                    var ipiy = SynonymUseRecorder.GetLastUseTimestamp(y.EntityId);
                    if (text == "")
                        return ipiy.CompareTo(ipix);
                    else
                    {
                        var cx = x.Meaning.IndexOf(text);
                        var cy = y.Meaning.IndexOf(text);
                        if (cx == cy)
                            return ipiy.CompareTo(ipix);
                        return cx.CompareTo(cy);
                    }
                });

                var inteliSenseDatas = new System.Collections.Generic.List<ErenLib.Wpf.InteliSense.InteliSenseData>();
                foreach (var v in synonymEntities)
                {
                    // A failure while building one item shows an error box and skips only that
                    // entity; the remaining entities are still added.
                    try
                    {
                        inteliSenseDatas.Add(new ErenLib.Wpf.InteliSense.InteliSenseData()
                        {
                            Tag = v,
                            Text = v.Meaning,
                            ToolTip = EaseTalk.Robot.Synonym.SynonymEntityEx.GetDisplayContent(v),
                        });
                    }
                    catch (System.Exception ex)
                    {
                        EaseTalk.Common.MsgBox.ShowError(ex.Message, null, null);
                    }
                }
                return inteliSenseDatas;
            }

            private System.Collections.Generic.List<EaseTalkClientServerShare.Entity.SynonymEntity> FindSynonyms(string text)
            {
                // Looks up entities by meaning string within this provider's account, passes the
                // result through xClone, then filters it.
                var synonymEntities = SynonymFinder.FindEntityByMeaningString(text, DbAccount);

                synonymEntities = ErenLib.Extensions.ListEx.xClone(synonymEntities);

                // Only entities for which CanAddToRule returns true are
                // offered.
                synonymEntities.RemoveAll(x => !EaseTalk.Robot.Synonym.SynonymEntityEx.CanAddToRule(x));
                return synonymEntities;
            }
        }

        //反向同义词智能感知
        private class ReverseSynonymInteliSenseProvider : InteliSenseProvider
        {
            public ReverseSynonymInteliSenseProvider(string dbAccount) : base(dbAccount)
            {
            }
            //input是已经输了哪些字符, extraText是还专门用于提取智能感知的文本
            protected override System.Collections.Generic.List<ErenLib.Wpf.InteliSense.InteliSenseData> CreateInteliSenseDatas(string input, string extraText)
            {
                System.Collections.Generic.List<ErenLib.Wpf.InteliSense.InteliSenseData> inteliSenseDatas = null;

                // Both strings are trimmed, with null treated as empty, so the loops below never
                // see null.
                input = ErenLib.Extensions.StringEx.xTrimEvenIfNull(input);
                extraText = ErenLib.Extensions.StringEx.xTrimEvenIfNull(extraText);

                var datas = new System.Collections.Generic.List<Data>();
                // Every suffix of input, dropping one leading character each round, is combined
                // with every prefix of extraText, including the empty one. For input "ab" and
                // extraText "c" the queries are "ab", "abc", "b", "bc", which is input length ×
                // (extraText length + 1) lookups. Empty input gives an empty list.
                while (input != "")
                {
                    for (int i = 0; i <= extraText.Length; i++)
                    {
                        var text = input + extraText.Substring(0, i);
                        var synonymEntities = SynonymFinder.FindEntityByRepliedString(text, DbAccount);
                        var datasTmp = Data.Create(synonymEntities, text);

                        datas.AddRange(datasTmp);
                    }
                    input = input.Substring(1);
                }

                // The same entity can be found by several query strings; after sorting, only its
                // best-ranked match is kept.
                datas = SortAndDistinct(datas);

                inteliSenseDatas = datas.ConvertAll(x =>
                {
                    var entity = x.Entity;
                    return new ErenLib.Wpf.InteliSense.InteliSenseData()
                    {
                        Tag = entity,
                        Text = entity.Meaning,
                        ToolTip = EaseTalk.Robot.Synonym.SynonymEntityEx.GetDisplayContent(entity),
                        InteliSenseFor = x.InteliSenseFor,
                    };
                });

                return inteliSenseDatas;
            }

            private System.Collections.Generic.List<Data> SortAndDistinct(System.Collections.Generic.List<Data> datas)
            {
                // Sorts by Data.CompareTo, then keeps the first occurrence of each entity. The
                // dictionary therefore keeps the entry that ranks highest.
                datas.Sort();
                // Entity keys use the SynonymEntity type's own Equals and GetHashCode.
                System.Collections.Generic.Dictionary<EaseTalkClientServerShare.Entity.SynonymEntity, bool> d = new System.Collections.Generic.Dictionary<EaseTalkClientServerShare.Entity.SynonymEntity, bool>();

                var ret = new System.Collections.Generic.List<Data>();
                for (var i = 0; i < datas.Count; i++)
                {
                    var entity = datas[i].Entity;
                    if (!d.ContainsKey(entity))
                    {
                        d[entity] = true;
                        ret.Add(datas[i]);
                    }
                }
                return ret;
            }

            /// <summary>
            /// One match of an entity against one query string: the kind of match, where the match
            /// starts, and the query text.
            /// </summary>
            private class Data : System.IComparable<Data>
            {
                public EaseTalkClientServerShare.Entity.SynonymEntity Entity;
                #region ReverseSynonymTypeEnum
                public enum ReverseSynonymTypeEnum
                {
                    Unknown,//未知
                    MeaningEqual,//精准匹配含义
                    ContentEqual,//精准匹配内容
                    MeaningContains,//模糊匹配含义
                    ContentContains,//模糊匹配内容
                }
                #endregion
                public ReverseSynonymTypeEnum Type;
                /// <summary>
                /// Longer query strings rank first, then Type in the enum's declared order, then a
                /// smaller StartIndex, then more recent use. A match for "abc" beats any match for
                /// "ab" whatever its type.
                /// </summary>
                public int CompareTo(Data other)
                {
                    var r = other.InteliSenseFor.Length.CompareTo(InteliSenseFor.Length);
                    if (r == 0) r = Type.CompareTo(other.Type);
                    if (r == 0) r = StartIndex.CompareTo(other.StartIndex);
                    if (r == 0)
                    {
                        var ipiy = SynonymUseRecorder.GetLastUseTimestamp(Entity.EntityId);
                        r = SynonymUseRecorder.GetLastUseTimestamp(other.Entity.EntityId).CompareTo(ipiy);
                    }
                    return r;
                }
                public int StartIndex;

                private static Data Create(string text, EaseTalkClientServerShare.Entity.SynonymEntity pse)
                {
                    // The checks run in priority order and stop at the first hit. Exact meaning,
                    // exact word, meaning substring, word substring.
                    ReverseSynonymTypeEnum type = ReverseSynonymTypeEnum.Unknown;
                    var idx = -1;
                    if (pse.Meaning == text)
                    {
                        type = ReverseSynonymTypeEnum.MeaningEqual;
                    }
                    else if (IsContentEqual(pse, text))
                    {
                        type = ReverseSynonymTypeEnum.ContentEqual;
                    }
                    else if ((idx = pse.Meaning.IndexOf(text)) >= 0)
                    {
                        type = ReverseSynonymTypeEnum.MeaningContains;
                    }
                    else if (IsContentContained(pse, text, out idx))
                    {
                        type = ReverseSynonymTypeEnum.ContentContains;
                    }

                    return new Data()
                    {
                        Entity = pse,
                        InteliSenseFor = text,
                        StartIndex = idx,
                        Type = type,
                    };
                }

                /// <summary>
                /// Returns the smallest index of text across all strings from
                /// GetWords, or -1 when none contains it.
                /// </summary>
                private static bool IsContentContained(EaseTalkClientServerShare.Entity.SynonymEntity pse, string text, out int sidx)
                {
                    // Scans every word from GetWords and keeps the smallest index found. For words
                    // "xxab" and "ab" with text "ab", minIdx goes 2, then 0. The method returns
                    // whether any word matched.
                    var minIdx = -1;
                    EaseTalk.Robot.Synonym.SynonymEntityEx.GetWords(pse).ForEach(x =>
                    {
                        var idx = x.IndexOf(text);
                        if (idx >= 0 && (minIdx < 0 || minIdx > idx))
                        {
                            minIdx = idx;
                        }
                    });
                    sidx = minIdx;
                    return sidx >= 0;
                }

                private static bool IsContentEqual(EaseTalkClientServerShare.Entity.SynonymEntity pse, string text)
                {
                    // True only when some word equals text exactly, as decided by the list's
                    // Contains.
                    return EaseTalk.Robot.Synonym.SynonymEntityEx.GetWords(pse).Contains(text);
                }
                public string InteliSenseFor;
                public static System.Collections.Generic.List<Data> Create(System.Collections.Generic.List<EaseTalkClientServerShare.Entity.SynonymEntity> synonymEntities, string text)
                {
                    var datas = new System.Collections.Generic.List<Data>();
                    // A null entity list from the finder becomes an empty list, so callers can add
                    // the result directly with AddRange.
                    if (synonymEntities != null)
                    {
                        datas = synonymEntities.ConvertAll(pse => Data.Create(text, pse));
                    }
                    return datas;
                }

                public System.Collections.Generic.List<Data> DistinctByEntity(System.Collections.Generic.List<Data> a)
                {
                    // Keeps the first Data for each Entity in list order, using DistinctComparer
                    // for equality.
                    return a.Distinct(new DistinctComparer()).ToList();
                }
                private class DistinctComparer : System.Collections.Generic.IEqualityComparer<Data>
                {
                    public bool Equals(Data x, Data y)
                    {
                        // Equality is by Entity reference only, ignoring type, index and query
                        // text.
                        return (object)x.Entity == (object)y.Entity;
                    }

                    public int GetHashCode(Data obj)
                    {
                        return obj.Entity.GetHashCode();
                    }
                }
            }
        }
        #endregion
    }
}
