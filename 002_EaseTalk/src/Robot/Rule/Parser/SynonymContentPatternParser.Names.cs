using System.Collections.Generic;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// The forbidden-entry marker and the other names callers use for expanding a synonym's
    /// content.
    /// </summary>
    partial class SynonymContentPatternParser
    {
        /// <summary>
        /// A phrasing that starts with this marker is an except word: "!不好" keeps "不好" out of a
        /// synonym of "好".
        /// </summary>
        private static string GetFobiddenString()
        {
            return "!";
        }

        public static List<string> Parse(string content, string dbAccount, out List<string> fobiddens) => ReplaceWithSynonyms(content, dbAccount, out fobiddens);

        public static HashSet<WildcardSymbol> Parse(string content, string dbAccount) => ReslovePlainText(content, dbAccount);

        /// <summary>The phrasings of the synonym's content (the except words are left out).</summary>
        public static List<string> ParseContent(SynonymEntity synonym, bool unused) => ReplaceWithSynonyms(synonym.Content, synonym.DbAccount, out List<string> fobiddens);
    }
}
