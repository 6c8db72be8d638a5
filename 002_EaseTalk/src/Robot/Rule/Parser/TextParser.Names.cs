namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// The other names callers use for parsing a text into its symbol graph.
    /// </summary>
    partial class TextParser
    {
        public static SymbolGraph Create(Symbol wobj, string dbAccount) => Parse(wobj, dbAccount);

        public static SymbolGraph GenerateSymbolGraph(string text, string dbAccount, bool isSimilarComparison = false) => Parse(text, dbAccount, isSimilarComparison);

        public static SymbolGraph ParseSentenceToGraph(string text, string dbAccount, bool bypassCache = false) => SymbolGraph.GetAndCache(text, dbAccount, bypassCache);

        public static SymbolGraph ParseSentenceGraph(string text, string dbAccount, bool bypassCache = false) => SymbolGraph.GetAndCache(text, dbAccount, bypassCache);
    }
}
