/*
 * Matches question text against reply patterns and scores how well each pattern fits. Each pattern
 * is parsed once into a graph, optimized and cached per database account and pattern text; the
 * cache entries for the affected rules are dropped whenever a synonym changes. Matching walks the
 * pattern graph and the text's symbol graph together through four mutually recursive overloads. It
 * carries a pending length wildcard, and the text node where that wildcard's span began, until a
 * solid symbol or the end of the text closes the span. Each match call builds its own memo table
 * keyed by the nodes being compared. Results come back as lists of contiguous text sections, each
 * tied to the pattern symbol that covered it, scored from character-length weights.
 */
namespace EaseTalk.Robot.Rule.Parser {
    using EaseTalk.Robot.Rule;
    using EaseTalk.Robot.Synonym;
    using EaseTalkClientServerShare.Entity;
    using ErenLib;
    using ErenLib.Extensions;
    using ErenLib.Wpf.Extensions;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class PatternSymbolGraph : SymbolGraph {
        /// <summary>
        /// Account the graph was built for; it selects the cache partition and is handed to the
        /// parser together with the pattern text.
        /// </summary>
        public readonly string DbAccount;

        public PatternSymbolGraph(string text, string dbAccount) : base(text) {
            this.DbAccount = dbAccount;
        }

        /// <summary>
        /// Any intermediate result list longer than this is cut down by TrimTooMany, which bounds
        /// how many combinations the recursion carries upward.
        /// </summary>
        private const int _TooManyCount = 30;

        /// <summary>
        /// With forceRefresh the cached graph is ignored and a freshly parsed one replaces it in
        /// the cache.
        /// </summary>
        public static PatternSymbolGraph Get(string patternText, string dbAccount, bool forceRefresh = false) {
            return PatternGraphCache.Get(patternText, dbAccount, forceRefresh);
        }

        /// <summary>
        /// A null or empty input list yields an empty list, never null; order follows the input,
        /// and each entry goes through the cache.
        /// </summary>
        public static List<PatternSymbolGraph> GetList(List<string> patternTexts, string dbAccount) {
            List<PatternSymbolGraph> graphs = new List<PatternSymbolGraph>();
            if (!patternTexts.xIsNullOrEmpty()) {
                foreach (string patternText in patternTexts) {
                    graphs.Add(PatternSymbolGraph.Get(patternText, dbAccount, false));
                }
            }
            return graphs;
        }

        /// <summary>
        /// Two-level cache: database account, then pattern text, then the parsed and optimized
        /// graph.
        /// </summary>
        private class PatternGraphCache {
            /// <summary>
            /// The single instance is created here only so that its constructor hooks the
            /// synonym-change event; nothing keeps a reference to it apart from that subscription.
            /// </summary>
            static PatternGraphCache() {
                _dict = new ConcurrentDictionary<string, ConcurrentDictionary<string, PatternSymbolGraph>>();
                new PatternGraphCache();
            }

            /// <summary>
            /// A cache miss, or forceRefresh, parses the pattern and stores the result, so the next
            /// call with the same text and account returns the same object.
            /// </summary>
            public static PatternSymbolGraph Get(string patternText, string dbAccount, bool forceRefresh = false) {
                PatternSymbolGraph graph = null;
                if (!forceRefresh) {
                    graph = TryGetCached(patternText, dbAccount);
                }
                if (graph == null) {
                    graph = CreateGraph(patternText, dbAccount);
                    AddToCache(graph, patternText, dbAccount);
                }
                return graph;
            }

            /// <summary>
            /// The subscription is what keeps cached graphs in step with synonym edits; without it
            /// a graph would keep the synonym set it was parsed with.
            /// </summary>
            private PatternGraphCache() {
                SynonymEntityEx.EvSynonymChanged += new EventHandler<SynonymChangedEventArgs>(SynonymEntityEx_EvSynonymChanged);
            }

            /// <summary>
            /// Accounts that have never cached a graph are skipped. Eviction runs on a background
            /// task, so a lookup made right after the event can still return the old graph.
            /// </summary>
            private void SynonymEntityEx_EvSynonymChanged(object sender, SynonymChangedEventArgs e) {
                if (_dict.ContainsKey(e.Entity.DbAccount)) {
                    TaskEx.Run(() => {
                        // Rules that used the synonym before the change and rules that use it
                        // after are both collected, so patterns gaining or losing the synonym are
                        // both evicted.
                        Dictionary<string, RobotRuleEntity> dictOld = RobotRuleEntityEx.GetRulesUsingSynonym(e.PreState);
                        Dictionary<string, RobotRuleEntity> dictNew = RobotRuleEntityEx.GetRulesUsingSynonym(e.Entity);
                        // Union works on the key/value pairs, so a rule found in both dictionaries
                        // is removed once; each rule key is then removed from the account's cache
                        // as a pattern-text key.
                        var dictAll = dictNew.Union(dictOld);
                        var ccd = _dict[e.Entity.DbAccount];
                        foreach (var rule in dictAll) {
                            ccd.xTryRemove(rule.Key);
                        }
                    });
                }
            }

            /// <summary>
            /// The account map is created on first use, and any existing graph under the same text
            /// is overwritten.
            /// </summary>
            private static void AddToCache(PatternSymbolGraph graph, string patternText, string dbAccount) {
                if (!_dict.ContainsKey(dbAccount)) {
                    _dict[dbAccount] = new ConcurrentDictionary<string, PatternSymbolGraph>();
                }
                _dict[dbAccount][patternText] = graph;
            }

            private static PatternSymbolGraph TryGetCached(string patternText, string dbAccount) {
                if (_dict.ContainsKey(dbAccount)) {
                    if (_dict[dbAccount].ContainsKey(patternText)) {
                        return _dict[dbAccount][patternText];
                    }
                }
                return null;
            }

            /// <summary>
            /// Optimize runs once at creation, so every cached graph is already optimized.
            /// </summary>
            private static PatternSymbolGraph CreateGraph(string patternText, string dbAccount) {
                PatternSymbolGraph graph = QuestionPatternParser.CreateGraph(patternText, dbAccount);
                graph.Optimize();
                return graph;
            }

            private static ConcurrentDictionary<string, ConcurrentDictionary<string, PatternSymbolGraph>> _dict;
        }

        public static void Test() {

        }

        /// <summary>
        /// A fresh MatchCache per call confines memoized results to this pair of graphs. A null
        /// result from the recursion means no match and is turned into an empty list. Several
        /// results are ordered best Score first, then adjacent duplicates are dropped.
        /// </summary>
        public List<PatternMatchTextResult> GetMatchResult(SymbolGraph txtGraph, string txtContext, string ptText) {
            MatchCache mc = new MatchCache();
            // Matching starts from the children of both roots, with no wildcard pending and no
            // span start.
            List<PatternMatchTextResult> rs = GetMatchResult(Root.Children, txtGraph.Root.Children, null, null, txtContext, ptText, mc);
            if (rs == null) {
                rs = new List<PatternMatchTextResult>();
            }
            if (rs.Count > 1) {
                rs.Sort((pce, pce2) => pce2.Score.CompareTo(pce.Score));
                RemoveDuplicates(rs);
            }
            return rs;
        }

        /// <summary>
        /// Works only on a list already sorted by Score: an entry is dropped when the one just
        /// before it has the same score and the same description. The index steps back after each
        /// removal so that runs of three or more collapse to one.
        /// </summary>
        private void RemoveDuplicates(List<PatternMatchTextResult> results) {
            for (int i = 1; i < results.Count; i++) {
                PatternMatchTextResult pm1 = results[i - 1];
                PatternMatchTextResult pm2 = results[i];
                if (pm1.Score == pm2.Score && pm1.MatchDesc == pm2.MatchDesc) {
                    results.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Matches one pattern node against one text node. Null means no match; a list holds the
        /// alternative ways the rest of both graphs can be covered. lengthWildcard is the wildcard
        /// node still waiting for its span to close, and tnfrom is the text node where that span
        /// began.
        /// </summary>
        private List<PatternMatchTextResult> GetMatchResult(SymbolGraphNode pn, SymbolGraphNode tn, SymbolGraphNode lengthWildcard, SymbolGraphNode tnfrom, string txtContext, string ptText, MatchCache mc) {
            List<PatternMatchTextResult> r = null;
            MatchCacheKey key = new MatchCacheKey(pn, tn, lengthWildcard, tnfrom);
            if (!mc.GetMatchResult(key, out r)) {
                // Nodes without a symbol are structural only: the recursion steps into their
                // children, either on both sides or on one side, while the other node stays in
                // place.
                if (pn.Symbol == null && tn.Symbol == null) {
                    r = GetMatchResult(pn.Children, tn.Children, lengthWildcard, tnfrom, txtContext, ptText, mc);
                }
                else if (pn.Symbol == null) {
                    r = GetMatchResult(pn.Children, tn, lengthWildcard, tnfrom, txtContext, ptText, mc);
                }
                else if (tn.Symbol == null) {
                    r = GetMatchResult(pn, tn.Children, lengthWildcard, tnfrom, txtContext, ptText, mc);
                }
                else if (pn.Symbol.IsSolid) {
                    // The optional symbol either consumes tn when its semantics match or is
                    // skipped. Skipping keeps the wildcard state and matches the pattern's
                    // children against the same text node.
                    if (pn.Symbol is SelectOneOrZeroSymbol) {
                        if (pn.Symbol.IsMatch(tn.Symbol.Semantics)) {
                            List<PatternSymbolGraph.PatternMatchTextResult> rs = GetMatchResult(pn.Children, tn.Children, null, null, txtContext, ptText, mc);
                            if (rs != null) {
                                AddSolidMatch(pn, tn, lengthWildcard, tnfrom, rs, txtContext, ptText);
                                r = rs;
                            }
                            else {
                                // The optional symbol matched tn, but nothing after it fitted, so
                                // it is treated as absent instead.
                                r = GetMatchResult(pn.Children, tn, lengthWildcard, tnfrom, txtContext, ptText, mc);
                            }
                        }
                        else {
                            // Symbol does not match tn, so the only way forward is to skip it.
                            List<PatternSymbolGraph.PatternMatchTextResult> rs = GetMatchResult(pn.Children, tn, lengthWildcard, tnfrom, txtContext, ptText, mc);
                            // With no wildcard pending, skipping is the only option. With one
                            // pending, a failed skip lets the wildcard absorb tn and retry this
                            // same pattern node on the next text nodes.
                            if (lengthWildcard == null) {
                                r = rs;
                            }
                            else {
                                if (rs != null) {
                                    r = rs;
                                }
                                else {
                                    r = GetMatchResult(pn, tn.Children, lengthWildcard, tnfrom, txtContext, ptText, mc);
                                }
                            }
                        }
                    }
                    else {
                        int wStartIdx;
                        // A solid match also needs the pending wildcard's span, from tnfrom up to
                        // but not including tn, to have an allowed length. For example, a span
                        // starting at index 3 with tn starting at 7 gives length 4. Children are
                        // matched with the wildcard cleared, because the solid symbol closes the
                        // span.
                        if (pn.Symbol.IsMatch(tn.Symbol.Semantics) && (lengthWildcard == null || (lengthWildcard.Symbol as LengthWildcardSymbol).IsLengthMatch(GetTextLength(tnfrom, txtContext, out wStartIdx, tn, false)))) {
                            List<PatternSymbolGraph.PatternMatchTextResult> rs = GetMatchResult(pn.Children, tn.Children, null, null, txtContext, ptText, mc);
                            // A non-null rs comes back from the children; AddSolidMatch then
                            // records tn's section, and the wildcard span ahead of it, in each
                            // alternative.
                            if (rs != null) {
                                AddSolidMatch(pn, tn, lengthWildcard, tnfrom, rs, txtContext, ptText);
                                r = rs;
                            }
                        }
                        else if (lengthWildcard != null) {
                            int startIdx;
                            int plen = GetTextLength(tnfrom, txtContext, out startIdx, tn, true);
                            LengthWildcardSymbol lwldSym = lengthWildcard.Symbol as LengthWildcardSymbol;
                            if (lwldSym.IsLengthMatch(plen)) {
                                r = GetMatchResult(pn, tn.Children, lengthWildcard, tnfrom, txtContext, ptText, mc);
                            }
                        }
                    }
                }
                else {
                    // The first wildcard reached opens the span at tn. A later adjacent wildcard
                    // merges into the same span and takes over only when it is an AnyLengthSymbol
                    // and the pending one is not, so that the more permissive length rule governs
                    // the span.
                    if (lengthWildcard == null) {
                        lengthWildcard = pn;
                        tnfrom = tn;
                    }
                    else if (!(lengthWildcard.Symbol is AnyLengthSymbol)) {
                        if (pn.Symbol is AnyLengthSymbol) {
                            lengthWildcard = pn;
                        }
                    }
                    // Moving on to the pattern's children with the same tn leaves the wildcard
                    // covering nothing yet; its span grows only as later solid mismatches absorb
                    // text nodes.
                    if (pn.Children.xCount() > 0) {
                        r = GetMatchResult(pn.Children, tn, lengthWildcard, tnfrom, txtContext, ptText, mc);
                    }
                    else {
                        // A wildcard that ends the pattern takes everything from tnfrom to the end
                        // of the text, and the result is a single section if that length is
                        // allowed. For example, a span starting at 9 in a 12-character text gives
                        // length 3.
                        int startIdx;
                        int ptxtLen = GetTextLength(tnfrom, txtContext, out startIdx);
                        LengthWildcardSymbol lwldSym = lengthWildcard.Symbol as LengthWildcardSymbol;
                        if (lwldSym.IsLengthMatch(ptxtLen)) {
                            PatternSymbolGraph.PatternMatchTextResult rs = new PatternMatchTextResult(txtContext, ptText);
                            rs.AddMatch(lengthWildcard.Symbol, startIdx, ptxtLen);
                            r = new List<PatternMatchTextResult> { rs };
                        }
                    }
                }
                // Trimming happens before storing, so the memo table only ever holds lists that
                // are already bounded.
                TrimTooMany(r);
                mc.SetMatchResult(key, r);
            }
            return r;
        }

        /// <summary>
        /// Null lists and lists of 30 or fewer entries are left alone. Longer ones are sorted
        /// best-first by the cheap score before xRemoveFromIndex(15), so whatever is removed comes
        /// from the lower-scoring tail.
        /// </summary>
        private void TrimTooMany(List<PatternMatchTextResult> rs) {
            if (rs.xCount() > _TooManyCount) {
                rs.Sort((x, y) => {
                    return y.GetScoreFast().CompareTo(x.GetScoreFast());
                });
                rs.xRemoveFromIndex(15);
            }
        }

        /// <summary>
        /// Tries one pattern node against each alternative text branch and concatenates every
        /// non-empty outcome. An empty or null branch list gives null, which means no match.
        /// </summary>
        private List<PatternMatchTextResult> GetMatchResult(SymbolGraphNode pn, List<SymbolGraphNode> tChildren, SymbolGraphNode lengthWildcard, SymbolGraphNode tnfrom, string txtContext, string ptText, MatchCache mc) {
            List<PatternMatchTextResult> r = null;
            MatchCacheKey key = new MatchCacheKey(pn, tChildren, lengthWildcard, tnfrom);
            if (!mc.GetMatchResult(key, out r)) {
                if (!tChildren.xIsNullOrEmpty()) {
                    foreach (SymbolGraphNode tn in tChildren) {
                        List<PatternSymbolGraph.PatternMatchTextResult> rs = GetMatchResult(pn, tn, lengthWildcard, tnfrom, txtContext, ptText, mc);
                        if (!rs.xIsNullOrEmpty()) {
                            if (r == null) {
                                r = rs;
                            }
                            else {
                                r.AddRange(rs);
                            }
                        }
                    }
                }
                TrimTooMany(r);
                mc.SetMatchResult(key, r);
            }
            return r;
        }

        /// <summary>
        /// Mirror of the overload above: each alternative pattern branch is tried against one text
        /// node, and the results are pooled.
        /// </summary>
        private List<PatternMatchTextResult> GetMatchResult(List<SymbolGraphNode> pChildren, SymbolGraphNode tn, SymbolGraphNode lengthWildcard, SymbolGraphNode tnfrom, string txtContext, string ptText, MatchCache mc) {
            List<PatternMatchTextResult> r = null;
            MatchCacheKey key = new MatchCacheKey(pChildren, tn, lengthWildcard, tnfrom);
            if (!mc.GetMatchResult(key, out r)) {
                if (!pChildren.xIsNullOrEmpty()) {
                    foreach (SymbolGraphNode pn in pChildren) {
                        List<PatternSymbolGraph.PatternMatchTextResult> rs = GetMatchResult(pn, tn, lengthWildcard, tnfrom, txtContext, ptText, mc);
                        if (!rs.xIsNullOrEmpty()) {
                            if (r == null) {
                                r = rs;
                            }
                            else {
                                r.AddRange(rs);
                            }
                        }
                    }
                }
                TrimTooMany(r);
                mc.SetMatchResult(key, r);
            }
            return r;
        }

        /// <summary>
        /// Called only after the rest of both graphs matched. An empty list means nothing remained
        /// to record, so one blank result is created first for the sections to attach to.
        /// </summary>
        private void AddSolidMatch(SymbolGraphNode pn, SymbolGraphNode tn, SymbolGraphNode lengthWildcard, SymbolGraphNode tnfrom, List<PatternSymbolGraph.PatternMatchTextResult> results, string txtContext, string ptText) {
            if (results.Count == 0) {
                results.Add(new PatternSymbolGraph.PatternMatchTextResult(txtContext, ptText));
            }
            // One MatchSection instance is shared by every result in the list; nothing in this
            // code changes a section after it has been created.
            PatternSymbolGraph.PatternMatchTextResult.AddMatchToAll(results, pn.Symbol, tn.Symbol.StartIndex, tn.Symbol.Length);
            // The pending wildcard covers from tnfrom's start up to tn's start, so its section
            // ends exactly where the solid section begins and the contiguity check in AddMatch
            // holds.
            if (lengthWildcard != null) {
                int startIdx;
                int len = GetTextLength(tnfrom, txtContext, out startIdx, tn, false);
                PatternSymbolGraph.PatternMatchTextResult.AddMatchToAll(results, lengthWildcard.Symbol, startIdx, len);
            }
        }

        /// <summary>
        /// Matches sets of pattern branches against sets of text branches. An empty list means both
        /// sides ran out together, which is a complete match with nothing left to record; null
        /// means no match.
        /// </summary>
        private List<PatternMatchTextResult> GetMatchResult(List<SymbolGraphNode> pChildren, List<SymbolGraphNode> tChildren, SymbolGraphNode lengthWildcard, SymbolGraphNode tnfrom, string txtContext, string ptText, MatchCache mc) {
            List<PatternMatchTextResult> r = null;
            MatchCacheKey key = new MatchCacheKey(pChildren, tChildren, lengthWildcard, tnfrom);
            if (!mc.GetMatchResult(key, out r)) {
                bool noTextLeft = tChildren.xIsNullOrEmpty();
                // Pattern exhausted: a complete match only if the text is exhausted too, or if a
                // pending wildcard can take all the remaining text.
                if (pChildren.xIsNullOrEmpty()) {
                    if (noTextLeft) {
                        r = new List<PatternMatchTextResult>();
                    }
                    else {
                        if (lengthWildcard != null) {
                            PatternMatchTextResult rs = GetLengthWildcardMatchResult(lengthWildcard, tnfrom, txtContext, ptText);
                            if (rs != null) {
                                r = new List<PatternSymbolGraph.PatternMatchTextResult>() { rs };
                            }
                        }
                    }
                }
                else {
                    // Text exhausted with pattern left. Success needs at least one remaining
                    // pattern branch made only of wildcards that accept zero length.
                    if (noTextLeft) {
                        if (lengthWildcard != null) {
                            // The text has ended while a wildcard is pending and pattern nodes
                            // remain. This is logged, then the pending wildcard alone is tried
                            // against the remaining text, if some remaining branch can be empty.
                            Log.Error("suspicious!", "pn:{pChildren.xToString()}");
                            PatternMatchTextResult rs = GetLengthWildcardMatchResult(lengthWildcard, tnfrom, txtContext, ptText);
                            if (rs != null && pChildren.Any(pan => AllNodeHasLengthWildcardSymbolAndMustBeEmpty(pan))) {
                                r = new List<PatternSymbolGraph.PatternMatchTextResult>() { rs };
                            }
                        }
                        else {
                            // With no wildcard pending, each branch that may be empty adds its own
                            // result, holding a zero-length section at the end of the text for the
                            // branch's first symbol.
                            foreach (var pan in pChildren) {
                                if (AllNodeHasLengthWildcardSymbolAndMustBeEmpty(pan)) {
                                    PatternSymbolGraph.PatternMatchTextResult rs = new PatternMatchTextResult(txtContext, ptText);
                                    rs.AddMatch(GetFirstSymbol(pan), txtContext.Length, 0);
                                    if (r == null) r = new List<PatternSymbolGraph.PatternMatchTextResult>();
                                    r.Add(rs);
                                }
                            }
                        }
                    }
                    else {
                        // Both sides have nodes left, so every pattern branch is paired with every
                        // text branch.
                        foreach (var pn in pChildren) {
                            foreach (var tn in tChildren) {
                                List<PatternSymbolGraph.PatternMatchTextResult> rs = GetMatchResult(pn, tn, lengthWildcard, tnfrom, txtContext, ptText, mc);
                                if (!rs.xIsNullOrEmpty()) {
                                    if (r == null) {
                                        r = rs;
                                    }
                                    else {
                                        r.AddRange(rs);
                                    }
                                }
                            }
                        }
                    }
                }
                TrimTooMany(r);
                mc.SetMatchResult(key, r);
            }
            return r;
        }

        /// <summary>
        /// Returns null when the span from tnfrom to the end of the text breaks the wildcard's
        /// length rule. Otherwise it returns a new result holding just that one section.
        /// </summary>
        private PatternSymbolGraph.PatternMatchTextResult GetLengthWildcardMatchResult(SymbolGraphNode lengthWildcard, SymbolGraphNode tnfrom, string txtContext, string ptText) {
            int startIdx;
            int ptxtLen = GetTextLength(tnfrom, txtContext, out startIdx);
            PatternSymbolGraph.PatternMatchTextResult rs = null;
            LengthWildcardSymbol lwldSym = lengthWildcard.Symbol as LengthWildcardSymbol;
            if (lwldSym.IsLengthMatch(ptxtLen)) {
                rs = new PatternSymbolGraph.PatternMatchTextResult(txtContext, ptText);
                rs.AddMatch(lengthWildcard.Symbol, startIdx, ptxtLen);
            }
            return rs;
        }

        /// <summary>
        /// True for a null or empty list, so a path that simply ends counts as able to be empty.
        /// </summary>
        private bool AllNodeHasLengthWildcardSymbolAndMustBeEmpty(List<SymbolGraphNode> pChildren) {
            if (!pChildren.xIsNullOrEmpty()) {
                foreach (SymbolGraphNode pn in pChildren) {
                    if (!AllNodeHasLengthWildcardSymbolAndMustBeEmpty(pn)) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True only when every symbol-bearing node down every branch is a LengthWildcardSymbol
        /// that accepts length 0. A solid symbol, or a wildcard needing at least one character,
        /// anywhere below makes it false.
        /// </summary>
        private bool AllNodeHasLengthWildcardSymbolAndMustBeEmpty(SymbolGraphNode pn) {
            if (pn.Symbol == null) return AllNodeHasLengthWildcardSymbolAndMustBeEmpty(pn.Children);
            LengthWildcardSymbol lwld = pn.Symbol as LengthWildcardSymbol;
            if (lwld == null) return false;
            if (!lwld.IsLengthMatch(0)) return false;
            return AllNodeHasLengthWildcardSymbolAndMustBeEmpty(pn.Children);
        }

        /// <summary>
        /// Measures the text from tnfrom's first symbol. With no tnto it runs to the end of the
        /// context. Otherwise it stops at tnto's start, or at its NextIndex when includeToNode is
        /// set. For example, from 3 to a node spanning 7 to 9 gives 4, or 6 inclusive. tnfrom must
        /// lead to a symbol, which the assert checks.
        /// </summary>
        private int GetTextLength(SymbolGraphNode tnfrom, string context, out int startIdx, SymbolGraphNode tnto = null, bool includeToNode = false) {
            startIdx = -1;
            Symbol fromSym = GetFirstSymbol(tnfrom);
            Symbol toSym = GetFirstSymbol(tnto);
            ErenLib.Util.Assert(fromSym != null);
            startIdx = fromSym.StartIndex;
            int len = toSym == null ? context.Length - startIdx : (includeToNode ? (toSym.NextIndex - startIdx) : (toSym.StartIndex - startIdx));
            return len;
        }

        /// <summary>
        /// Skips symbol-less nodes by always following the first child, so it finds the symbol on
        /// the leftmost path only.
        /// </summary>
        private Symbol GetFirstSymbol(SymbolGraphNode sg) {
            if (sg == null) return null;
            if (sg.Symbol != null) return sg.Symbol;
            return GetFirstSymbol(sg.Children[0]);
        }

        public partial class PatternMatchTextResult {
            public string PatternText { get; private set; }
            public string TextContext { get; private set; }
            /// <summary>
            /// Sections are kept sorted by start index, and each one begins where the previous one
            /// ends, so together they tile a continuous stretch of the text.
            /// </summary>
            private List<PatternSymbolGraph.PatternMatchTextResult.MatchSection> Matches = new List<PatternSymbolGraph.PatternMatchTextResult.MatchSection>();

            /// <summary>
            /// Semantic matching can accept text that is not identical to a plain-text symbol. This
            /// checks the literal text: it is false as soon as one plain-text section differs from
            /// its covered substring, and true when there are no plain-text sections.
            /// </summary>
            public bool IsPlainTextExactMatch() {
                foreach (PatternMatchTextResult.MatchSection ms in Matches) {
                    if (ms.PatternSymbol is PlainTextSymbol) {
                        if (ms.PatternSymbol.MatchText != TextContext.Substring(ms.StartIndexOfMatchText, ms.LengthOfMatchText)) {
                            return false;
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// The new result gets its own section list, holding the same MatchSection objects.
            /// Cached scores are not copied, so the clone recomputes them on first use.
            /// </summary>
            public PatternSymbolGraph.PatternMatchTextResult Clone() {
                PatternSymbolGraph.PatternMatchTextResult r = new PatternSymbolGraph.PatternMatchTextResult(TextContext, PatternText);
                r.Matches = new List<PatternSymbolGraph.PatternMatchTextResult.MatchSection>(this.Matches);
                return r;
            }

            public PatternMatchTextResult(string txt, string ptTxt) {
                this.TextContext = txt;
                this.PatternText = ptTxt;
            }

            /// <summary>
            /// Sections arrive from the end of the text backwards as the recursion unwinds, so each
            /// new one has to end where the existing ones begin.
            /// </summary>
            public void AddMatch(Symbol patternSymbol, int startIdx, int length) {
                PatternMatchTextResult.MatchSection ms = new MatchSection() {
                    LengthOfMatchText = length,
                    PatternSymbol = patternSymbol,
                    StartIndexOfMatchText = startIdx
                };
                this.AddMatch(ms);
            }

            /// <summary>
            /// Every insert re-sorts and re-checks contiguity. Any exception from the check is
            /// logged and not propagated, so the section stays added either way.
            /// </summary>
            private void AddMatch(PatternMatchTextResult.MatchSection ms) {
                Matches.Add(ms);
                try {
                    AssertOk();
                }
                catch (Exception ex) {
                    Log.Exception(ex);
                }
                // Adding a section invalidates the cached score, description and fast score, and
                // they are recomputed lazily on the next read.
                this._score = null;
                this._matchDesc = null;
                this._scoreFast = null;
            }

            /// <summary>
            /// Sorts by start index, then by length, and asserts that each section begins exactly
            /// at the previous section's end.
            /// </summary>
            private void AssertOk() {
                Matches.Sort((l, r) => {
                    int res = l.StartIndexOfMatchText.CompareTo(r.StartIndexOfMatchText);
                    if (res == 0) {
                        res = l.LengthOfMatchText.CompareTo(r.LengthOfMatchText);
                    }
                    return res;
                });
                for (int i = 1; i < Matches.Count; i++) {
                    PatternMatchTextResult.MatchSection preMs = Matches[i - 1];
                    PatternMatchTextResult.MatchSection ms = Matches[i];
                    ErenLib.Util.Assert(ms.StartIndexOfMatchText == preMs.StartIndexOfMatchText + preMs.LengthOfMatchText);
                }
            }

            /// <summary>
            /// Builds one section and appends it to each result in the list, so all alternatives
            /// record the same span for that symbol.
            /// </summary>
            public static void AddMatchToAll(List<PatternSymbolGraph.PatternMatchTextResult> results, Symbol patternSymbol, int startIdx, int length) {
                PatternMatchTextResult.MatchSection ms = new MatchSection() {
                    LengthOfMatchText = length,
                    PatternSymbol = patternSymbol,
                    StartIndexOfMatchText = startIdx
                };
                foreach(PatternSymbolGraph.PatternMatchTextResult result in results) {
                    result.AddMatch(ms);
                }
            }

            /// <summary>
            /// Lazily computed from the sections by UpdateMatchDescAndScore, which fills this
            /// value, the integer score and the description together.
            /// </summary>
            public double Score {
                get {
                    if (_score == null) UpdateMatchDescAndScore();
                    return _score.Value;
                }
            }

            /// <summary>
            /// Percentage form of Score, rounded, for example 0.398 becomes 40.
            /// </summary>
            public int ScoreInt {
                get {
                    if (_iscore == null) UpdateMatchDescAndScore();
                    return _iscore.Value;
                }
            }

            private double? _score;
            private int? _iscore;
            private string _matchDesc = null;

            public string MatchDesc {
                get {
                    if (_matchDesc == null) {
                        UpdateMatchDescAndScore();
                    }
                    return _matchDesc;
                }
            }

            public void AppendToTextBlock(TextBlock tb) {
                foreach (PatternSymbolGraph.PatternMatchTextResult.MatchSection ms in Matches) {
                    ms.AppendToTextBlock(tb, TextContext);
                }
            }

            /// <summary>
            /// The description joins each section's label and covered text with "+", in text order.
            /// The score is the share of length weight from matched symbols against wildcards. For
            /// example, a 2-character plain match weighs about 1.973 and a 3-character wildcard
            /// about 2.985, giving 1.973 / 4.958 ≈ 0.398.
            /// </summary>
            private void UpdateMatchDescAndScore() {
                try {
                    if (Matches.xIsNullOrEmpty()) {
                        this._matchDesc = "";
                        this._score = 0;
                    }
                    else {
                        Matches.Sort((ml, mr) => {
                            int res = ml.StartIndexOfMatchText.CompareTo(mr.StartIndexOfMatchText);
                            if (res == 0) {
                                res = ml.LengthOfMatchText.CompareTo(mr.LengthOfMatchText);
                            }
                            return res;
                        });
                        StringBuilder descSb = new StringBuilder();
                        descSb.Append(Matches[0].GetDesc(TextContext));
                        // max sums the wildcard weights only, and rs sums the non-wildcard weights
                        // only; every section adds to exactly one of the two sums.
                        double max = Matches[0].GetWildcardWeight();
                        double rs = Matches[0].GetMatchWeight();
                        for (int i = 1;i < Matches.Count;i++) {
                            PatternMatchTextResult.MatchSection preMs = Matches[i - 1];
                            PatternMatchTextResult.MatchSection ms = Matches[i];
                            ErenLib.Util.Assert(ms.StartIndexOfMatchText == preMs.StartIndexOfMatchText + preMs.LengthOfMatchText);
                            descSb.Append("+" + ms.GetDesc(TextContext));
                            max += ms.GetWildcardWeight();
                            rs += ms.GetMatchWeight();
                        }
                        this._matchDesc = descSb.ToString();
                        // Ranges from 0, when wildcards covered everything, to 1, when there are
                        // no wildcards at all.
                        this._score = rs / (max + rs);
                        this._iscore = (int)Math.Round(this._score.Value * 100);
                    }
                }
                catch (Exception ex) {
                    Log.Exception(ex);
                    this._score = 0;
                    this._iscore = 0;
                }
            }

            private double? _scoreFast = null;

            /// <summary>
            /// A cheaper ranking used only for trimming: the plain ratio of non-wildcard characters
            /// to covered characters, without length weighting. For example, 2 matched and 3
            /// wildcard characters give 0.4. Zero covered characters give 0.
            /// </summary>
            public double GetScoreFast() {
                if (_scoreFast == null) {
                    double score = 0;
                    if (!Matches.xIsNullOrEmpty()) {
                        int matchLen = 0;
                        int wildcardLen = 0;
                        foreach (PatternSymbolGraph.PatternMatchTextResult.MatchSection ms in Matches) {
                            if (ms.PatternSymbol is LengthWildcardSymbol) {
                                wildcardLen += ms.LengthOfMatchText;
                            }
                            else {
                                matchLen += ms.LengthOfMatchText;
                            }
                        }
                        score = matchLen + wildcardLen;
                        if (score > 0) {
                            score = matchLen / score;
                        }
                        _scoreFast = score;
                    }
                }
                return _scoreFast.Value;
            }

            /// <summary>
            /// One contiguous stretch of the text, given by start index and length, together with
            /// the pattern symbol that covered it.
            /// </summary>
            public class MatchSection {
                public Symbol PatternSymbol;
                public int StartIndexOfMatchText;
                public int LengthOfMatchText;

                /// <summary>
                /// Produces the symbol's label followed by the covered text in brackets; the label
                /// comes from GetSymbolMeaningDesc.
                /// </summary>
                public string GetDesc(string context) {
                    return $"{GetSymbolMeaningDesc(PatternSymbol)}[{context.Substring(StartIndexOfMatchText, LengthOfMatchText)}]";
                }

                /// <summary>
                /// Writes the label, then the covered text in red, then an empty bracket pair, to
                /// the WPF TextBlock.
                /// </summary>
                public void AppendToTextBlock(TextBlock tb, string context) {
                    tb.xAppendText($" {GetSymbolMeaningDesc(PatternSymbol)}");
                    tb.xAppendText(context.Substring(StartIndexOfMatchText, LengthOfMatchText), Brushes.Red);
                    tb.xAppendText("[]");
                }

                /// <summary>
                /// A synonym symbol is labelled with each synonym's meaning wrapped in bars,
                /// followed by xRemoveLastChar. A number symbol gets a fixed label, and any other
                /// symbol uses its own match text.
                /// </summary>
                private string GetSymbolMeaningDesc(Symbol symbol) {
                    string desc = "";
                    if (symbol is SynonymSymbol) {
                        SynonymSymbol syms = symbol as SynonymSymbol;
                        foreach(EaseTalkClientServerShare.Entity.SynonymEntity se in syms.Synonyms) {
                            desc += $"|{se.Meaning}|";
                        }
                        desc = desc.xRemoveLastChar();
                    }
                    else if (symbol is NumberSymbol) {
                        desc = "数字";
                    }
                    else {
                        desc = symbol.MatchText;
                    }
                    return desc;
                }

                /// <summary>
                /// Wildcard sections weigh by their length, and all other sections give 0 here.
                /// </summary>
                public double GetWildcardWeight() {
                    if (PatternSymbol is LengthWildcardSymbol) return GetLengthWeight(LengthOfMatchText);
                    return 0;
                }

                /// <summary>
                /// Only non-wildcard sections count here. A synonym match is discounted to 95% of
                /// its length weight, so a literal match of the same length scores higher.
                /// </summary>
                public double GetMatchWeight() {
                    double weight = 0;
                    if (!(PatternSymbol is LengthWildcardSymbol)) {
                        weight = GetLengthWeight(LengthOfMatchText);
                        if (PatternSymbol is SynonymSymbol) {
                            weight *= 0.95;
                        }
                    }
                    return weight;
                }

                /// <summary>
                /// Slightly below linear for short spans: length 1 weighs about 0.963 and length 2
                /// about 1.973, nearing the plain length as it grows; length 0 weighs 0.
                /// </summary>
                private double GetLengthWeight(int length) {
                    return ((1 - Math.Exp(length * -1)) * 0.1 + 0.9) * length;
                }
            }
        }

        /// <summary>
        /// Memo key of four values, which are nodes, node lists or null. Equality is reference
        /// identity position by position, so it is only meaningful within one match call over fixed
        /// graphs.
        /// </summary>
        private class MatchCacheKey : IEquatable<MatchCacheKey> {
            private readonly object[] Params;

            public MatchCacheKey(object p1, object p2, object p3, object p4) {
                Params = new object[] { p1, p2, p3, p4 };
                _hashCode = ComputeHashCode();
            }

            private int _hashCode;

            public override int GetHashCode() {
                return _hashCode;
            }

            /// <summary>
            /// The hash is the sum of the parts' hashes. Swapped arguments collide in the hash but
            /// are still told apart by Equals, which compares by position.
            /// </summary>
            private int ComputeHashCode() {
                int r = 0;
                foreach (object i in Params) {
                    r += i == null ? 0 : i.GetHashCode();
                }
                return r;
            }

            /// <summary>
            /// Dictionary picks up this IEquatable implementation through the default comparer; a
            /// null other is not handled.
            /// </summary>
            public bool Equals(MatchCacheKey other) {
                for (int i = 0; i < this.Params.Length; i++) {
                    if (this.Params[i] != other.Params[i]) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Memo table for a single match call. Lists are cloned on the way in and on the way out
        /// because callers append sections to the lists they get back, which would otherwise
        /// corrupt the stored entry.
        /// </summary>
        private class MatchCache {
            private Dictionary<MatchCacheKey, List<PatternMatchTextResult>> _dict;

            private static int callCount = 0;
            private static int hitCount = 0;

            /// <summary>
            /// Clone with a null or empty source hands back the list as it is, so a cached null
            /// still means no match and reads as a hit.
            /// </summary>
            public bool GetMatchResult(MatchCacheKey key, out List<PatternMatchTextResult> result) {
                result = null;
                callCount++;
                bool has = false;
                if (_dict.ContainsKey(key)) {
                    result = Clone(_dict[key]);
                    has = true;
                    hitCount++;
                }
                return has;
            }

            /// <summary>
            /// Stores null results as well, so failed comparisons are not recomputed either.
            /// </summary>
            public void SetMatchResult(MatchCacheKey key, List<PatternSymbolGraph.PatternMatchTextResult> result) {
                _dict[key] = Clone(result);
            }

            /// <summary>
            /// Copies each result, giving it its own section list; a null or empty list is returned
            /// itself and not copied.
            /// </summary>
            private List<PatternSymbolGraph.PatternMatchTextResult> Clone(List<PatternSymbolGraph.PatternMatchTextResult> source) {
                List<PatternSymbolGraph.PatternMatchTextResult> copy = null;
                if (source.xIsNullOrEmpty()) {
                    copy = source;
                }
                else {
                    copy = new List<PatternSymbolGraph.PatternMatchTextResult>();
                    foreach (PatternSymbolGraph.PatternMatchTextResult i in source) {
                        copy.Add(i.Clone());
                    }
                }
                return copy;
            }

            public MatchCache() {
                _dict = new Dictionary<MatchCacheKey, List<PatternMatchTextResult>>();
            }
        }
    }
}
