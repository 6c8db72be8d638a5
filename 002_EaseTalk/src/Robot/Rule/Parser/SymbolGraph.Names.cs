using System;
using System.Collections.Generic;

namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// The other names callers use for operations of SymbolGraph.
    /// </summary>
    public partial class SymbolGraph
    {
        public void ForEachNode(Action<SymbolGraphNode> act) => TraverseDepthFirst(act);

        public static void IterateCommon(List<SymbolGraphNode> children, Action<SymbolGraphNode> act) => TraverseDepthFirst(children, act);

        public double FrequencyOf(string semantic) => GetSemanticTf(semantic);

        /// <summary>
        /// Builds the graph's tables (semantics, term frequencies, start indexes) once, before the
        /// graph is cached and matched.
        /// </summary>
        public void Optimize() => GenerateGraphInfo();

        public static SymbolGraph FromSentence(string text, string dbAccount, bool bypassCache) => GetAndCache(text, dbAccount, bypassCache);
    }
}
