using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// The other names callers use for getting a parsed pattern graph (all through the cache of
    /// Get) and for walking or showing it.
    /// </summary>
    public partial class PatternSymbolGraph
    {
        public static PatternSymbolGraph Parse(string patternText, string dbAccount, bool forceRefresh = false) => Get(patternText, dbAccount, forceRefresh);

        public static PatternSymbolGraph FromPattern(string patternText, string dbAccount, bool forceRefresh = false) => Get(patternText, dbAccount, forceRefresh);

        public static PatternSymbolGraph ToPatternSymbolGraph(string patternText, string dbAccount, bool forceRefresh = false) => Get(patternText, dbAccount, forceRefresh);

        public static PatternSymbolGraph MultiTreadInit(string patternText, string dbAccount, bool forceRefresh = false) => Get(patternText, dbAccount, forceRefresh);

        public static PatternSymbolGraph LoadFromEntityFrame(string patternText, string dbAccount, bool forceRefresh = false) => Get(patternText, dbAccount, forceRefresh);

        public static List<PatternSymbolGraph> ParseManyFromPatternList(List<string> patternTexts, string dbAccount) => GetList(patternTexts, dbAccount);

        public static List<PatternSymbolGraph> ListFromEntityFrame(List<string> patternTexts, string dbAccount) => GetList(patternTexts, dbAccount);

        public void ForeachSymbol(Func<SymbolGraphNode, bool> f) => TraverseDepthFirst(f);

        public partial class PatternMatchTextResult
        {
            public void AppendPatternTextTo(TextBlock tb) => AppendToTextBlock(tb);
        }
    }
}
