using System.Collections.Generic;

namespace EaseTalk.RobotV2
{
    /// <summary>
    /// What the rule test window shows of one rule and question: the verdict and the match steps.
    /// </summary>
    public class RuleQuestionTestResult
    {
        public bool IsMatchRuleQuestion;
        public List<string> PatternMatchDescs;
    }
}
