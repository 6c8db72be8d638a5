/*
 * Splits the body of a {one:...} or {one!:...} selector into alternatives at commas that are
 * unescaped and outside nested braces. Each segment is parsed with QuestionPatternParser.Parse
 * over indexes in the full pattern. The resulting symbols, including those inside nested
 * selectors, are then checked so that no wildcard appears inside a selector.
 */
using ErenLib.Extensions;
using ErenLib.Wpf.Controls;
using System.Collections.Generic;

namespace EaseTalk.Robot.Rule.Parser
{
    class QuestionPatternSelectorParser
    {
        public static List<Symbol> Parse(string pattern, string dbAccount, int fromidx, string sub)
        {
            var res = new List<Symbol>();
            // lastidx is the absolute end of the body in pattern. Each round parses from fromidx
            // up to the next top-level comma, or to lastidx when there is none, then moves past
            // the comma. An empty segment ends the loop, so with a trailing comma, as in "a,",
            // only "a" is parsed.
            int lastidx = fromidx + sub.Length;
            while (true)
            {
                var index = IndexOfCommaOutSymbol(pattern, fromidx, lastidx);
                if (index == -1) index = lastidx;
                if (index > fromidx)
                {
                    var symbol = QuestionPatternParser.Parse(pattern, dbAccount, fromidx, index);
                    res.Add(symbol);
                    fromidx = index + 1;
                }
                else
                {
                    break;
                }
            }
            CheckWrapWildcard(res, pattern);
            return res;
        }

        static void CheckWrapWildcard(List<Symbol> list, string pattern)
        {
            foreach (var item in list)
            {
                if (item is WildcardSymbol) throw new CtlRichTextBox.SyntaxErrorException(pattern, "不允许在{one}{one!}等语法中放置通配符", item.StartIndex, item.MatchText.Length);
                if (item is SelectOneOrZeroSymbol)
                {
                    var selector = item as SelectOneOrZeroSymbol;
                    CheckWrapWildcard(selector.CompoudSymbols, pattern);
                }
                else if (item is SelectOneSymbol)
                {
                    var selector = item as SelectOneSymbol;
                    CheckWrapWildcard(selector.CompoudSymbols, pattern);
                }
            }
        }

        //从fromidx开始，位于花括号之外且未被转义的逗号下标
        static int IndexOfCommaOutSymbol(string str, int fromidx, int lastidx)
        {
            if (!(fromidx < lastidx)) return -1;
            for (int i = fromidx; i < lastidx; i++)
            {
                if (str.xIsNotEscapedCharacter(i, '{', '\\'))
                {
                    // Jumps to the variable's right brace so that commas inside it are skipped;
                    // the loop's increment then steps past the brace. An unclosed brace returns
                    // -1, which the caller reads as no comma.
                    i = str.xIndexOfRightBrace(i + 1, '\\');
                    if (i < 0) return -1;
                    continue;
                }
                if (str.xIsNotEscapedCharacter(i, ',', '\\'))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
