/*
 * Turns a rule string into a SymbolGraph of alternative readings. The rule is split into words,
 * numbers become wildcard symbols and synonym matches are looked up. These are merged into one
 * symbol list sorted by position. ConstructSymbolGraph then walks the rule from left to right,
 * keeping a frontier of nodes and always extending the nodes whose symbols end earliest. Where a
 * symbol is needed but none starts, a single-character plain-text node is used.
 */
using EaseTalk.AI.WordSplitterNs;
using EaseTalk.AI.WordSplitterNs.WordNs;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EaseTalk.Robot.Rule.Parser
{
    partial class TextParser
    {
        public static SymbolGraph Parse(string rule, string context, bool isSimilarComparison = false)
        {
            var allSymbols = ParseToSymbols(rule, context, isSimilarComparison);
            // Sort by StartIndex, then NextIndex. GetWillSymbols scans this list in order and
            // breaks early, so it depends on this ordering.
            allSymbols.Sort((l, r) =>
            {
                int res = l.StartIndex.CompareTo(r.StartIndex);
                if (res == 0)
                {
                    res = l.NextIndex.CompareTo(r.NextIndex);
                }
                return res;
            });

            // The rule itself is passed as the graph's context, so every symbol position indexes
            // into the rule text.
            return ConstructSymbolGraph(allSymbols, rule);
        }

        /// <summary>
        /// Parses the symbol's matched text in similar-comparison mode, so no synonym symbols are
        /// kept. It then calls AddIndex with wobj.StartIndex on each node that holds a symbol; the
        /// null check skips nodes without one.
        /// </summary>
        public static SymbolGraph Parse(Symbol wobj, string context)
        {
            var g = Parse(wobj.MatchText, context, true);
            g.ForEachNode(i => { if (i.Symbol != null) i.Symbol.AddIndex(wobj.StartIndex); });
            return g;
        }

        /// <summary>
        /// Parses a rule for an account id and shows the graph's string form through
        /// xShowStringWithNotePad.
        /// </summary>
        public static void Test()
        {
            string id = EaseTalk.Common.Account.AccountHelper.GetOrginalId("");
            string rule = "";

            var g = Parse(rule, id);
            g.ConvertToString().xShowStringWithNotePad();
        }

        private static SymbolGraph ConstructSymbolGraph(List<Symbol> allSymbols, string context)
        {
            SymbolGraph g = new SymbolGraph(context);

            var parent = g.Root;

            // The first layer hangs off the root and covers what starts at index 0.
            var curr = ConstructNextSymbolNode(0, allSymbols, context, new List<SymbolGraphNode>() { parent });
            while (curr.Count > 0)
            {
                // Extend first the nodes that end earliest. For "abc" with symbols a(0-1), ab(0-2)
                // and bc(1-3), the frontier [a, ab] gives minIdx 1 and a is followed by bc. Next
                // ab ends at 2, where no symbol starts, so a plain "c" follows. Both bc and c end
                // at 3 and the loop stops.
                int minIdx = curr.Min(i=>i.Symbol.NextIndex);
                Util.Assert(minIdx <= context.Length);
                if (minIdx == context.Length)
                {
                    break;
                }

                // Every frontier node that ends at minIdx gets the same next layer. The other
                // nodes stay in curr for a later round.
                var toExtends = curr.xRemove(i => i.Symbol.NextIndex == minIdx);

                var next = ConstructNextSymbolNode(minIdx, allSymbols, context, toExtends);
                curr.AddRange(next);
            }

            return g;
        }

        private static List<SymbolGraphNode> ConstructNextSymbolNode(int startIdx, List<Symbol> allSymbols, string context, List<SymbolGraphNode> parents)
        {
            Util.Assert(parents.Count > 0);

            var currNodes = ConstructWillSymbolNodeStartWith(startIdx, allSymbols, context);

            // Several parents ending at the same index are joined through one multi-parent node.
            // The new nodes hang below it instead of being copied under each parent.
            if (parents.Count > 1)
            {
                SymbolGraphMultiParentNode mutilPNode = new SymbolGraphMultiParentNode();
                foreach(var i in currNodes)
                {
                    i.Parent = mutilPNode;
                }
                mutilPNode.Children = currNodes;

                // Each parent's Children list is replaced, not appended to.
                foreach (var p in parents) p.Children = new List<SymbolGraphNode>() { mutilPNode };
                mutilPNode.Parents = parents;
            }
            else
            {
                parents[0].Children = currNodes;
                foreach (var i in currNodes) i.Parent = parents[0];
            }                

            // The returned frontier holds the leaves below the new nodes: a node with children is
            // followed down to its childless descendants.
            currNodes = CollapseAllPlainTextNode(currNodes);

            return currNodes;
        }

        private static List<SymbolGraphNode> CollapseAllPlainTextNode(List<SymbolGraphNode> nodes)
        {
            List<SymbolGraphNode> all = new List<SymbolGraphNode>();

            foreach(var c in nodes)
            {
                all.AddRange(CollapseAdjacentPlainTextNode(c));
            }

            return all;
        }

        /// <summary>
        /// Recurses through Children until it reaches nodes with no children.
        /// </summary>
        private static List<SymbolGraphNode> CollapseAdjacentPlainTextNode(SymbolGraphNode node)
        {
            if (node.Children.xIsNullOrEmpty())
            {
                return new List<SymbolGraphNode>() { node }; 
            }

            return CollapseAllPlainTextNode(node.Children);
        }

        private static SymbolGraphNode ConstructCurrentPlainTextNode(int startIdx, string context)
        {
            return SymbolGraphNode.Create(new PlainTextSymbol(context.Substring(startIdx, 1), startIdx));
        }
        /// <summary>
        /// Candidates that begin exactly at startIdx become nodes; candidates that begin later are
        /// dropped here and picked up in a later round.
        /// </summary>
        private static List<SymbolGraphNode> ConstructWillSymbolNodeStartWith(int startIdx, List<Symbol> allSymbols, string context)
        {
            var willSymbols = GetWillSymbols(startIdx, allSymbols);
            if (willSymbols.xIsNullOrEmpty())
            {
                return new List<SymbolGraphNode>() { ConstructCurrentPlainTextNode(startIdx, context) };
            }

            var willNodes = willSymbols.Where(i => i.Symbol.StartIndex == startIdx).ToList();
            // Some candidates start after startIdx, so a one-character plain-text node is added to
            // let a path advance towards them. For example, with startIdx 0 and only b(1-2), the
            // result is just a plain node for the character at 0.
            if(willNodes.Count < willSymbols.Count)
            {
                willNodes.Add(ConstructCurrentPlainTextNode(startIdx, context));
            }

            return willNodes;
        }

        /// <summary>
        /// Relies on allSymbols being sorted by StartIndex. The window is bounded by the NextIndex
        /// of the first symbol at or after startIdx.
        /// </summary>
        private static List<SymbolGraphNode> GetWillSymbols(int startIdx, List<Symbol> allSymbols)
        {
            List<Symbol> all = new List<Symbol>();

            int priority = -1;
            foreach (var c in allSymbols)
            {
                if (c.StartIndex >= startIdx)
                {
                    if (priority < 0)
                    {
                        // For example, with a(0-1), ab(0-2) and bc(1-3) at startIdx 0, the bound
                        // is 1: a and ab are kept, and bc ends the scan.
                        priority = c.NextIndex;
                        all.Add(c);                        
                    }
                    else if (c.StartIndex < priority)
                    {
                        all.Add(c);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return all.ConvertAll(i => SymbolGraphNode.Create(i));
        }

        /// <summary>
        /// Word splitting runs on the original rule. Atomic words are reduced to non-overlapping
        /// ranges and number words become wildcards, all before synonym parsing.
        /// </summary>
        private static List<Symbol> ParseToSymbols(string rule, string context, bool isSimilarComparison)
        {
            List<PlainTextSymbol> plainTextSymbols = WordSpliter.SplitForUnexhaustedMode_zh(rule, false, true);

            List<PlainTextSymbol> atomicTextWords = plainTextSymbols.Where(i => i.Word is IAtomicTextWord).ToList();
            atomicTextWords.Sort((l, r) => l.StartIndex.CompareTo(r.StartIndex));
            var atomicTextWordRanges = WordSpliter.GetNoOverlappedRangeListFromWordList_zh(atomicTextWords, rule);

            var wildcards = ConvertOtherSpecialWordToWildcardSymbol(plainTextSymbols); 


            // Only the synonym lookup sees the lowercased rule.
            rule = rule.ToLower();
            var synSyms = SynonymParser.Parse(rule, context, wildcards, atomicTextWordRanges);

            var syms = ConvertToSymbols(synSyms, plainTextSymbols, isSimilarComparison);

            return syms;
        }

        /// <summary>
        /// Spans are compared as "start-next" strings.
        /// </summary>
        private static List<Symbol> ConvertToSymbols(HashSet<Symbol> synSyms, List<PlainTextSymbol> plainTextSymbols, bool isSimilarComparison)
        {
            List<Symbol> all = plainTextSymbols.ConvertAll(i => (Symbol)i);

            HashSet<string> plainTextStrs = new HashSet<string>();
            foreach (var c in plainTextSymbols)
            {
                plainTextStrs.Add(c.StartIndex + "-" + c.NextIndex);
            }

            foreach (var c in synSyms)
            {
                string hasher = c.StartIndex + "-" + c.NextIndex;
                // For example, a synonym spanning 2-4 with no split word at 2-4 adds a plain-text
                // symbol of its matched text at 2.
                if (!plainTextStrs.Contains(hasher))
                {
                    all.Add(new PlainTextSymbol(new TextWord(c.MatchText), c.StartIndex));
                }
            }

            // In similar-comparison mode, synonyms appear only through their plain-text forms.
            if (!isSimilarComparison)
            {
                all.AddRange(synSyms);
            }


            return all;
        }

        /// <summary>
        /// Keeps all synonym symbols and adds only those plain-text words whose start-next span no
        /// synonym covers.
        /// </summary>
        private static List<Symbol> DeleteRepeatSymbolsWithPlainTextWords(HashSet<Symbol> synSyms, List<PlainTextSymbol> plainTextSymbols)
        {
            List<Symbol> all = synSyms.ToList();

            HashSet<string> synSymbolStrs = new HashSet<string>();
            foreach (var c in synSyms)
            {
                synSymbolStrs.Add(c.StartIndex + "-" + c.NextIndex);
            }

            foreach (var c in plainTextSymbols)
            {
                string hasher = c.StartIndex + "-" + c.NextIndex;
                if (!synSymbolStrs.Contains(hasher))
                {
                    all.Add(c);
                }
            }


            return all;
        }

        /// <summary>
        /// Of the special words, only NumberWord items are turned into wildcards, as NumberSymbol
        /// with the same text and start.
        /// </summary>
        private static List<WildcardSymbol> ConvertOtherSpecialWordToWildcardSymbol(List<PlainTextSymbol> plainTextSymbols)
        {
            return plainTextSymbols.Where(i => i.Word is NumberWord).Select(i => (WildcardSymbol)(new NumberSymbol(i.MatchText, i.StartIndex))).ToList();
        }
    }
}
