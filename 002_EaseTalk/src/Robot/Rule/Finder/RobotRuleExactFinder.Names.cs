using System.Collections.Generic;
using System.Threading.Tasks;
using EaseTalk.Robot.Rule.Parser;
using EaseTalk.Robot.Rule.Testor;

namespace EaseTalk.Robot.Rule.Finder
{
    /// <summary>
    /// The other names callers use for the rule searches.
    /// </summary>
    partial class RobotRuleExactFinder
    {
        public static Task<List<RuleMatchResult>> SearchIn(string question, string seller, ChatContext context = null, bool useCache = true) => FindBestRulesAsync(question, seller, context, useCache);

        public static List<PatternMatchSingleResult> SearchGraphMatchedRules(SymbolGraph qGraph, string question, List<PatternSymbolGraph> patternGraphs) => FindRuleByPatternGraphs(qGraph, question, patternGraphs);

        public static List<PatternMatchSingleResult> GetMatchScores(SymbolGraph qGraph, string question, List<PatternSymbolGraph> patternGraphs) => FindRuleByPatternGraphs(qGraph, question, patternGraphs);
    }
}
