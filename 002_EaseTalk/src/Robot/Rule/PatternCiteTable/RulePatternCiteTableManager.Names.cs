using System.Collections.Generic;
using EaseTalk.Robot.Rule.Parser;

namespace EaseTalk.Robot.Rule.PatternCiteTable
{
    /// <summary>
    /// The other name the rule finder uses for the candidate lookup.
    /// </summary>
    partial class RulePatternCiteTableManager
    {
        /// <summary>The patterns that cite any semantic of the text graph.</summary>
        public static HashSet<string> GetPatterns_AnyCiteChildWord(SymbolGraph graph, string dbAccount) => GetRuleIdBySymbolGraph(graph, dbAccount);
    }
}
