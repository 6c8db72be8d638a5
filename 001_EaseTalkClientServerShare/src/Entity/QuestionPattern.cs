namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// A V3 question pattern of a RobotRuleEntityV2: a question matches when it holds every keyword
    /// (or one of its synonyms).
    /// </summary>
    public class QuestionPattern
    {
        public RuleKeyword[] Keywords;
    }
}
