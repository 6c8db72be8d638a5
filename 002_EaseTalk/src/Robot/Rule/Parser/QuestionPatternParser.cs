/*
 * Turns a question pattern string into a chain of syntax symbols, and then into a graph of
 * SymbolGraphNode objects. Parse walks the text from left to right. Each _Parse call starts at the
 * previous symbol's NextIndex and yields either a plain-text run or one brace variable, which
 * ParseToSymbol sorts into a wildcard, length wildcard, selector or registered synonym. Selector
 * bodies go to QuestionPatternSelectorParser, which calls back into Parse on index ranges of the
 * same pattern, so positions stay absolute. CreateGraph then expands each symbol into nodes and
 * hangs them under the loose ends left by the previous symbol.
 */
using ErenLib.Extensions;
using ErenLib.Wpf.Controls;
using EaseTalk.Robot.Synonym;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EaseTalk.Robot.Rule.Parser
{
    class QuestionPatternParser
    {

        /// <summary>
        /// 根据出题模式解析得到语法标记，从头到尾解析整个模式文本
        /// </summary>
        /// <param name="pattern">出题的模式文本</param>
        /// <param name="dbAccount">查询同义词所用的账号</param>
        /// <returns>返回语法标记，不是字符</returns>
        public static Symbol Parse(string pattern, string dbAccount)
        {
            return Parse(pattern, dbAccount, 0, pattern.Length);
        }

        /// <summary>
        /// Calls _Parse repeatedly, passing in the symbol built so far, until it returns null at
        /// maxidx. The result is the last symbol built, or null when minidx is already at or past
        /// maxidx. Example: "hi{*}yo" gives plain text "hi", then "{*}", then plain text "yo".
        /// </summary>
        public static Symbol Parse(string pattern, string dbAccount, int minidx, int maxidx)
        {
            Symbol symbol = null;
            while (true)
            {
                Symbol current = _Parse(pattern, dbAccount, minidx, maxidx, symbol);
                if (current == null)
                {
                    break;
                }
                symbol = current;
            }
            return symbol;
        }

        public static void Test()
        {
        }

        static Symbol _Parse(string pattern, string dbAccount, int minidx, int maxidx, Symbol lastSymbol = null)
        {
            // Resuming right after the previous symbol makes the symbols cover the range with no
            // gaps.
            int startLookIndex = lastSymbol == null ? minidx : lastSymbol.NextIndex;
            if (startLookIndex >= maxidx)
                return null;

            if (pattern.xIsNotEscapedCharacter(startLookIndex, '{', '\\'))
            {
                var endIndex = pattern.xIndexOfRightBrace(startLookIndex + 1, '\\');
                // A variable must close inside the current range, so for selector segments a brace
                // cannot run past the segment end. The error span is clipped to the pattern
                // length.
                if (endIndex < 0 || endIndex >= maxidx)
                {
                    throw new CtlRichTextBox.SyntaxErrorException(pattern, "变量缺少右花括号", startLookIndex,
                        Math.Min(maxidx, pattern.Length) - startLookIndex);
                }
                var text = pattern.Substring(startLookIndex, endIndex + 1 - startLookIndex);
                return ParseToSymbol(pattern, startLookIndex, text, lastSymbol, dbAccount);
            }
            else
            {
                //如果没有变量，那就整个语句都是普通语句了
                var index = pattern.xIndexOfConsiderEscape("{", startLookIndex + 1, '\\');
                // The search for the next unescaped brace starts one character past the start,
                // because the start character is known not to open a variable. If no brace comes
                // before maxidx, the text runs to the end of the range.
                if (index < 0 || index >= maxidx) index = Math.Min(pattern.Length, maxidx);
                var text = pattern.Substring(startLookIndex, index - startLookIndex);
                return new PlainTextSymbol(text, startLookIndex, lastSymbol);
            }
        }

        static Symbol ParseToSymbol(string pattern, int fromidx, string sub, Symbol pre, string dbAccount)
        {
            if (sub == @"{*}")
            {
                return new AnyLengthSymbol(sub, fromidx, pre);
            }
            else if (sub.StartsWith(@"{*:"))
            {
                // Drops the leading "{*:" and the closing brace, so "{*:2,5}" yields tag "2,5".
                var tag = sub.Substring(3, sub.Length - 4);
                if (tag == DDLLBBJCCMKBOEGBFOEBDMFNKJICFHCINNH.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(118316))
                {
                    return new AddressSymbol(sub, fromidx, pre);
                }
                else if(tag == DDLLBBJCCMKBOEGBFOEBDMFNKJICFHCINNH.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(118324))
                {
                    return new NumberSymbol(sub, fromidx, pre);
                }
                // Two reserved tags map to their own symbols; any other tag is read as a length
                // spec split on the comma.
                var dats = tag.Split(',');
                return ParseLengthWildcard(dats, pattern, fromidx, sub, pre);
            }
            else if (sub.StartsWith(@"{one:"))
            {
                // The body starts five characters past the brace, after "{one:", and ends before
                // the closing brace. Passing fromidx + 5 keeps the nested symbols' indexes
                // absolute in pattern.
                var symbols = QuestionPatternSelectorParser.Parse(pattern, dbAccount, fromidx + 5, sub.Substring(5, sub.Length - 6));
                return new SelectOneOrZeroSymbol(sub, fromidx, pre, symbols);
            }
            else if (sub.StartsWith(@"{one!:"))
            {
                // Same as the case above, but with the six-character "{one!:" prefix. Select adds
                // no empty alternative for this symbol, so one option must match.
                var symbols = QuestionPatternSelectorParser.Parse(pattern, dbAccount, fromidx + 6, sub.Substring(6, sub.Length - 7));
                return new SelectOneSymbol(sub, fromidx, pre, symbols);
            }
            else
            {
                // Any other variable is the name between the braces, looked up as a synonym under
                // dbAccount. An unknown name is a syntax error covering the whole variable.
                var entity = sub.Substring(1, sub.Length - 2).GetSynonym(dbAccount);
                if (entity == null)
                {
                    throw new CtlRichTextBox.SyntaxErrorException(pattern, "出现了未注册的参数: " + sub, fromidx, sub.Length);
                }
                return new SynonymSymbol(sub, fromidx, pre, new List<EaseTalkClientServerShare.Entity.SynonymEntity>() { entity });
            }
        }

        /// <summary>
        /// Maps the comma-separated length spec to a symbol: "3" is a fixed length, ",5" at most 5,
        /// "2," at least 2, and "2,5" a range. Any failure is logged and rethrown as a syntax error
        /// spanning the whole variable. This includes non-numeric text, such as the empty spec from
        /// "{*:}", where Convert.ToInt32 throws.
        /// </summary>
        static Symbol ParseLengthWildcard(string[] arr, string pattern, int fromidx, string sub, Symbol pre)
        {
            try
            {
                if (arr.Length == 0 || arr.Length > 2) throw new Exception(khDHJbBMKaiFixXJ.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(8449));
                if (arr.Length == 1)
                {
                    var num = Convert.ToInt32(arr[0]);
                    return new FixLengthSymbol(sub, fromidx, pre, num);
                }
                else if (arr[0] == "")
                {
                    var num = Convert.ToInt32(arr[1]);
                    return new NotMoreThanLengthSymbol(sub, fromidx, pre, num);
                }
                else if (arr[1] == "")
                {
                    var num = Convert.ToInt32(arr[0]);
                    return new NotLessThanLengthSymbol(sub, fromidx, pre, num);
                }
                else
                {
                    var from = Convert.ToInt32(arr[0]);
                    var to = Convert.ToInt32(arr[1]);
                    return new RangeLengthSymbol(sub, fromidx, pre, to, from);
                }
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex, "解析语法{num}参数时发生了异常", "要解析的数据: ", 276);
                throw new CtlRichTextBox.SyntaxErrorException(pattern, "出现不符合语法的变量: " + sub, fromidx, sub.Length);
            }
        }

        /// <summary>
        /// 将出题模式解析为语法标记节点组成的图
        /// </summary>
        /// <param name="pattern">出题的模式文本</param>
        /// <param name="dbAccount">查询同义词所用的账号</param>
        /// <returns></returns>
        public static PatternSymbolGraph CreateGraph(string pattern, string dbAccount)
        {
            var list = new PatternSymbolGraph(pattern, dbAccount);
            // A null or empty pattern yields a graph holding only its root.
            if (!string.IsNullOrEmpty(pattern))
            {
                var symbol = Parse(pattern, dbAccount);

                // lastNodes holds the current loose ends. Each symbol's nodes are attached under
                // them, and the leaves of those new nodes become the ends for the next symbol.
                var lastNodes = new List<SymbolGraphNode>() { list.Root };
                foreach (var item in symbol.List)
                {
                    var nodes = CreateNodesForOneSymbol(item, pattern, dbAccount);
                    MergeSymbolGraphNodes(nodes, lastNodes);
                    lastNodes = GetUnitailedEnds(nodes);
                }
            }
            return list;
        }


        /// <summary>
        /// Collects the nodes visited from mainbody by SymbolGraph.IterateCommon whose Children are
        /// null or empty; the next symbol is attached at these nodes.
        /// </summary>
        static List<SymbolGraphNode> GetUnitailedEnds(List<SymbolGraphNode> mainbody)
        {
            var unto = new List<SymbolGraphNode>();
            SymbolGraph.IterateCommon(mainbody, (node) =>
            {
                if (node.Children.xIsNullOrEmpty()) unto.Add(node);
            });
            return unto;
        }

        static List<SymbolGraphNode> CreateNodesForOneSymbol(Symbol symbol, string pattern, string dbAccount)
        {
            List<SymbolGraphNode> nodeList = null;
            if (symbol is PlainTextSymbol)
            {
                //如果是纯字符类，则将解析结果按照字符分组
                var graph = TextParser.Create(symbol, dbAccount);
                // TextParser expands plain text into its own graph. Only the root's children are
                // taken, so that graph's root does not become a node here.
                nodeList = graph.Root.Children;
            }
            else if (symbol is SelectorSymbol)
            {
                nodeList = Select(symbol as SelectorSymbol, pattern, dbAccount);
            }
            else
            {
                var node = SymbolGraphNode.Create(symbol);
                nodeList = new List<SymbolGraphNode>() { node };
            }
            return nodeList;
        }

        /// <summary>
        /// The alternatives' nodes are joined into one sibling list, so each becomes a separate
        /// branch under the same parent.
        /// </summary>
        static List<SymbolGraphNode> Select(SelectorSymbol symbol, string pattern, string dbAccount)
        {
            var nodeList = new List<SymbolGraphNode>();
            var list = new PatternSymbolGraph(pattern, dbAccount);
            foreach (var item in symbol.CompoudSymbols)
            {
                nodeList.AddRange(CreateNodesForOneSymbol(item, pattern, dbAccount));
            }
            if (symbol is SelectOneOrZeroSymbol)
            {
                // The extra empty node is a branch that matches nothing, which lets an optional
                // selector be skipped.
                nodeList.Add(new SymbolGraphNode());
            }
            return nodeList;
        }

        static void MergeSymbolGraphNodes(List<SymbolGraphNode> mainbody, List<SymbolGraphNode> lastnodes)
        {
            // Several loose ends are joined through one multi-parent node. Each end's Children is
            // replaced by a list holding only that node, and the new body hangs off it once
            // instead of under every end.
            if (lastnodes.Count > 1)
            {
                var node = new SymbolGraphMultiParentNode();
                var nodes = new List<SymbolGraphNode>() { node };
                lastnodes.ForEach(x => x.Children = nodes);
                node.Parents = lastnodes;
                node.AddChildNode(mainbody);
            }
            else if (lastnodes.Count == 1)
            {
                lastnodes[0].AddChildNode(mainbody);
            }
            else
            {
                // Having no loose end at all is treated as an error.
                throw new Exception(khDHJbBMKaiFixXJ.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(8588));
            }
        }
    }
}
