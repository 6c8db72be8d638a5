namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// One keyword of a rule pattern, with the synonyms that stand for it (comma separated).
    /// </summary>
    public class RuleKeyword
    {
        public string Keyword;
        public string SynonymCsv;
    }
}
