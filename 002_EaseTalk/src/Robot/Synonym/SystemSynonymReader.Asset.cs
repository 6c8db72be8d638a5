using System.Collections.Generic;

namespace EaseTalk.Robot.Synonym
{
    /// <summary>
    /// Where the built-in synonyms lie: XML resources of the resource assembly EaseTalk.UI
    /// (002_EaseTalk.UI/Config), read through AssetXmlHelper.
    /// </summary>
    partial class SystemSynonymReader
    {
        /// <summary>The system synonyms, seeded first.</summary>
        public const string Config_catalog1 = "Config/catalog1.xml";

        /// <summary>The default synonym groups of a new account, seeded after them.</summary>
        public const string Config_catalog2 = "Config/catalog2.xml";

        public static List<object> LoadDefaultReSynons() => LoadSynonyms();

        public static List<object> LoadDefaultSynons() => LoadUserSynonyms();
    }
}
