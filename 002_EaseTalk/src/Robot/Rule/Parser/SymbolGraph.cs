/*
 * Builds a symbol graph for a text by parsing it, and caches it by category and exact text until a
 * synonym change empties the cache. After parsing, GenerateGraphInfo walks the graph depth first
 * under a per-instance lock and builds four lookups: match text to start indices, semantic value
 * to nodes, start index to nodes, and semantic value to term frequency. The lookup methods read
 * these dictionaries directly. The Semantics and Words getters generate them on demand. Graphs
 * obtained through GetAndCache or DotPass come back with the lookups already built.
 */
using ErenLib.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// 除Root外，保证图中各节点Symbol为非空
    /// </summary>
    public partial class SymbolGraph
    {
        /// <summary>
        /// Holds built graphs in a two-level map, category first and then text, so the same text
        /// under different categories yields separate graphs.
        /// </summary>
        private class SymbolGraphCache
        {
            /// <summary>
            /// Replaced rather than cleared when synonyms change, so every graph is rebuilt on its
            /// next request.
            /// </summary>
            private static ConcurrentDictionary<string, ConcurrentDictionary<string, SymbolGraph>> _dict;
            /// <summary>
            /// With bypassCache true the lookup is skipped. The freshly built graph still
            /// overwrites any cached entry for the same category and text.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static SymbolGraph GetAndCache(string text, string category, bool bypassCache = false)
            {
                SymbolGraph sg = null;
                if (!bypassCache)
                {
                    sg = TryGet(text, category);
                }
                // A null here covers both a cache miss and a bypassed lookup.
                if (sg == null)
                {
                    sg = CreateNew(text, category);
                    Cache(sg, text, category);
                }
                return sg;
            }
            /// <summary>
            /// Creates the map and one instance whose constructor subscribes to the static
            /// synonym-changed event. That subscription is the only place the instance is kept.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            static SymbolGraphCache()
            {
                _dict = new ConcurrentDictionary<string, ConcurrentDictionary<string, SymbolGraph>>();
                new SymbolGraphCache();
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private SymbolGraphCache()
            {
                Synonym.SynonymEntityEx.EvSynonymChanged += SynonymEntityEx_EvSynonymChanged;
            }
            /// <summary>
            /// Swaps in a new empty map. Code already holding the old inner map finishes against
            /// it, while later TryGet calls miss and rebuild.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void SynonymEntityEx_EvSynonymChanged(object sender, Synonym.SynonymChangedEventArgs e)
            {
                _dict = new ConcurrentDictionary<string, ConcurrentDictionary<string, SymbolGraph>>();
            }
            /// <summary>
            /// Creates the inner map the first time a category is seen. An existing entry for the
            /// same text is replaced.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static void Cache(SymbolGraph v, string text, string category)
            {
                if (!_dict.ContainsKey(category))
                {
                    _dict[category] = new ConcurrentDictionary<string, SymbolGraph>();
                }
                _dict[category][text] = v;
            }
            /// <summary>
            /// Returns null when either the category or the text is absent, which GetAndCache
            /// treats as a miss.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static SymbolGraph TryGet(string text, string category)
            {
                if (_dict.ContainsKey(category))
                {
                    if (_dict[category].ContainsKey(text))
                    {
                        return _dict[category][text];
                    }
                }
                return null;
            }
            /// <summary>
            /// Generates graph info immediately after parsing, so cached graphs have every lookup
            /// dictionary ready.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static SymbolGraph CreateNew(String text, string category)
            {
                SymbolGraph sg = TextParser.GenerateSymbolGraph(text, category, false);
                sg.GenerateGraphInfo();
                return sg;
            }
        }
        /// <summary>
        /// Created with a null symbol. Traversal starts from its children, so the root never enters
        /// the lookups.
        /// </summary>
        public readonly SymbolGraphNode Root;
        public readonly string Text;
        private double _textLengthReciprocal;
        /// <summary>
        /// Computed lazily, with zero meaning not yet computed. For example, a 4-character text
        /// gives 0.25. A null or empty text gives 1e-12, so the stored value is never zero and is
        /// not recomputed.
        /// </summary>
        public double TextLengthReciprocal
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_textLengthReciprocal == 0)
                {
                    if (!string.IsNullOrEmpty(Text))
                    {
                        _textLengthReciprocal = 1d / Text.Length;
                    }
                    else
                    {
                        _textLengthReciprocal = 1e-12;
                    }
                }
                return _textLengthReciprocal;
            }
        }
        /// <summary>
        /// 语义值->拥有该语义值的节点列表(不包含斐波拉契、闭包连等生成的节点)
        /// </summary>
        private Dictionary<string, List<SymbolGraphNode>> _semanticSymbolDict;
        /// <summary>
        /// 语义值(不包含斐波拉契、闭包连等生成的节点)->tf值 
        /// </summary>
        private Dictionary<string, double> _semanticTfDict;
        /// <summary>
        /// Null until GenerateGraphInfo runs, and the Semantics getter uses that null as its
        /// trigger.
        /// </summary>
        private HashSet<string> _semantics;
        /// <summary>
        /// 起始索引->拥有该起始索引的节点列表(左闭右开)
        /// </summary>
        private Dictionary<int, List<SymbolGraphNode>> _startIdxDict;
        /// <summary>
        /// 匹配文本->匹配文本出现过的起始索引列表
        /// </summary>
        private Dictionary<string, HashSet<int>> _wordDict;
        /// <summary>
        /// Per-instance lock that serialises rebuilds of the lookup dictionaries.
        /// </summary>
        private object _synobj;

        /// <summary>
        /// All lookup dictionaries stay null here. GenerateGraphInfo must run before
        /// GetSymbolsBySemanticValue, GetNodesBySymbolStartIndex or GetSemanticTf is called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SymbolGraph(string v)
        {
            _textLengthReciprocal = 0;
            _synobj = new object();
            Root = SymbolGraphNode.Create(null);
            Text = v;
        }
        /// <summary>
        /// 获取指定语义值的全部图节点Symbol(不包含斐波拉契、闭包连等生成的节点)
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<Symbol> GetSymbolsBySemanticValue(string v)
        {
            // Returns a new list each call, and an empty list rather than null for an unknown
            // value.
            if (_semanticSymbolDict.TryGetValue(v, out var list))
            {
                return list.Select(x => x.Symbol).ToList();
            }
            return new List<Symbol>();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ConvertToString()
        {
            // Writes one line per entry from the root's string form, each followed by a newline.
            List<string> list = Root.ConvertToString();
            StringBuilder sb = new StringBuilder();
            foreach (var item in list)
            {
                sb.AppendLine(item);
            }
            return sb.ToString();
        }
        /// <summary>
        /// 获取指定文本的符号图
        /// </summary>
        /// <param name="text"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SymbolGraph GetAndCache(string text, string category, bool pass = false)
        {
            return SymbolGraphCache.GetAndCache(text, category, pass);
        }
        /// <summary>
        /// Same as GetAndCache with the lookup skipped. The rebuilt graph replaces the cached
        /// entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SymbolGraph DotPass(string ktext, string category)
        {
            return SymbolGraphCache.GetAndCache(ktext, category, true);
        }
        /// <summary>
        /// 获取给定起始索引在符号图中对应的节点
        /// </summary>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal List<SymbolGraphNode> GetNodesBySymbolStartIndex(int startIndex, int nextIdx)
        {
            // Stays null, not empty, when no node starts at startIndex, so callers must check for
            // null.
            List<SymbolGraphNode> list = null;
            // Keeps only symbols ending at or before nextIdx, with NextIndex as an exclusive end.
            // For example, startIndex 2 and nextIdx 5 keep spans [2,3) to [2,5) but drop [2,6).
            if (_startIdxDict.ContainsKey(startIndex))
            {
                //获取指定起始索引的节点+符合结束索引要求
                list = _startIdxDict[startIndex].Where(x => x.Symbol.NextIndex <= nextIdx).ToList();
            }
            return list;
        }

        /// <summary>
        /// Built lazily and left out of JSON output.
        /// </summary>
        [JsonIgnore]
        public HashSet<string> Semantics
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_semantics == null)
                {
                    GenerateGraphInfo();
                }
                return _semantics;
            }
        }

        /// <summary>
        /// Built lazily. Keys are exact MatchText values compared with the default ordinal string
        /// comparer.
        /// </summary>
        public Dictionary<string, HashSet<int>> Words
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_wordDict == null)
                {
                    GenerateGraphInfo();
                }
                return _wordDict;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetSemanticTf(string semantics)
        {
            // Uses 0 as the fallback for a semantic value with no entry, including when the graph
            // has no semantics at all.
            return _semanticTfDict.xTryGetValue(semantics, 0d);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TraverseDepthFirst(Action<SymbolGraphNode> act)
        {
            // Starts at the root's children, so act never receives the root.
            TraverseDepthFirst(Root.Children, act);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraverseDepthFirst(List<SymbolGraphNode> children, Action<SymbolGraphNode> act)
        {
            HashSet<SymbolGraphNode> set = new HashSet<SymbolGraphNode>();
            // Wraps act in a predicate that always returns true, so every reachable node is
            // visited once.
            TraverseDepthFirst(children, x => { act(x); return true; }, set);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TraverseDepthFirst(Func<SymbolGraphNode, bool> f)
        {
            HashSet<SymbolGraphNode> set = new HashSet<SymbolGraphNode>();
            TraverseDepthFirst(Root.Children, f, set);
        }
        /// <summary>
        /// The shared set stops a node reachable through several parents from being visited twice.
        /// When f returns false, the rest of that sibling list and the node's children are skipped,
        /// but enclosing levels continue. A rejected node is not recorded, so it can be offered
        /// again through another parent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void TraverseDepthFirst(List<SymbolGraphNode> children, Func<SymbolGraphNode, bool> f, HashSet<SymbolGraphNode> traversed)
        {
            if (children.xIsNullOrEmpty()) return;
            foreach (var nd in children)
            {
                if (traversed.Contains(nd))
                {
                    continue;
                }
                if (f(nd))
                {
                    traversed.Add(nd);
                    TraverseDepthFirst(nd.Children, f, traversed);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// 包含指定单词
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainWord(string v)
        {
            // Triggers graph info generation on first use through the Words getter.
            return Words.ContainsKey(v);
        }

        /// <summary>
        /// 获取指定单词出现的频率
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetWordFrequency(string v)
        {
            // Counts distinct start indices, not nodes. For example, "a" matched by nodes at
            // starts 0, 0 and 3 gives 2.
            HashSet<int> list = Words.xTryGetValue(v);
            return list?.Count ?? 0;
        }

        /// <summary>
        /// Builds everything in local variables and assigns the fields only after the walk. Each
        /// call rebuilds from scratch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void GenerateGraphInfo()
        {
            lock (_synobj)
            {
                Dictionary<string, HashSet<int>> wordDict = new Dictionary<string, HashSet<int>>();
                int totalSemanticCount = 0;
                Dictionary<string, List<SymbolGraphNode>> semanticSymbolDict = new Dictionary<string, List<SymbolGraphNode>>();
                Dictionary<int, List<SymbolGraphNode>> startIdxDict = new Dictionary<int, List<SymbolGraphNode>>();
                this.TraverseDepthFirst(nd =>
                {
                    // Skips nodes without a symbol. Per the class summary, only the root should
                    // lack one.
                    if (nd.Symbol != null)
                    {
                        #region matchText
                        string str = nd.Symbol.MatchText;
                        if (!wordDict.ContainsKey(str))
                        {
                            wordDict[str] = new HashSet<int>();
                        }
                        wordDict[str].Add(nd.Symbol.StartIndex);
                        #endregion
                        #region 语义
                        string[] strs = nd.Symbol.Semantics;
                        // Counts every semantic value on every node, duplicates included, and
                        // serves as the frequency denominator.
                        totalSemanticCount += strs.Count();
                        foreach (var item in strs)
                        {
                            if (!semanticSymbolDict.ContainsKey(item))
                            {
                                semanticSymbolDict[item] = new List<SymbolGraphNode>();
                            }
                            // A node is listed under each of its semantic values, so one node can
                            // appear in several lists.
                            semanticSymbolDict[item].Add(nd);
                        }
                        #endregion
                        #region 包含左边界
                        // Start index lists let GetNodesBySymbolStartIndex find candidate
                        // continuations without walking the graph.
                        int startIdx = nd.Symbol.StartIndex;
                        if (!startIdxDict.ContainsKey(startIdx)) startIdxDict[startIdx] = new List<SymbolGraphNode>();
                        startIdxDict[startIdx].Add(nd);
                        #endregion
                    }
                });
                var semantics = new HashSet<string>();
                semantics.xAddRange(semanticSymbolDict.Select(x => x.Key));
                _semantics = semantics;
                _semanticSymbolDict = semanticSymbolDict;
                _startIdxDict = startIdxDict;
                _wordDict = wordDict;
                _semanticTfDict = new Dictionary<string, double>();
                // Term frequency is the node count for a value divided by the total count. For
                // example, nodes {A}, {A,B}, {C} give a total of 4, so A is 0.5 and B and C are
                // 0.25 each. With no semantics the dictionary stays empty and no division occurs.
                if (totalSemanticCount > 0)
                {
                    foreach (var kv in _semanticSymbolDict)
                    {
                        _semanticTfDict[kv.Key] = kv.Value.Count * 1.0 / totalSemanticCount;
                    }
                }
            }
        }
    }
}
