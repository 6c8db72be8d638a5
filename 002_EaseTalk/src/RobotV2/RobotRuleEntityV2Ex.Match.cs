using System.Collections.Generic;
using System.Linq;
using EaseTalkClientServerShare.Entity;
using ErenLib.Extensions;

namespace EaseTalk.RobotV2
{
    /// <summary>
    /// How a V2 rule answers a buyer question: its match score, its answers, and the goods it is
    /// tied to.
    /// </summary>
    static partial class RobotRuleEntityV2Ex
    {
        /// <summary>
        /// 1 when the (normalized) question is one of the rule's questions or holds every keyword
        /// (or a synonym of it) of one V3 pattern; else the largest share of one pattern's keywords
        /// it holds (0 when none).
        /// </summary>
        public static double GetQuestionMatchScore(this RobotRuleEntityV2 rule, string question)
        {
            if ((rule.GetQuestions() ?? new List<string>()).Any(q => RobotRuleEntityV2.NormalizeQuestionString(q) == question)) return 1;
            double best = 0;
            foreach (var pattern in rule.GetPatternsV3() ?? new QuestionPattern[0])
            {
                var keywords = pattern.Keywords ?? new RuleKeyword[0];
                if (keywords.Length == 0) continue;
                var held = keywords.Count(k => KeywordOrSynonyms(k).Any(w => question.Contains(w)));
                best = System.Math.Max(best, (double)held / keywords.Length);
            }
            return best;
        }

        private static IEnumerable<string> KeywordOrSynonyms(RuleKeyword k)
        {
            var words = new List<string> { k.Keyword };
            if (!string.IsNullOrEmpty(k.SynonymCsv)) words.AddRange(k.SynonymCsv.Split(','));
            return words.Select(RobotRuleEntityV2.NormalizeQuestionString).Where(w => !string.IsNullOrEmpty(w));
        }

        /// <summary>The rule editor's test of a question: whether the rule answers it, and the steps of the match.</summary>
        public static RuleQuestionTestResult TestQuestion(this RobotRuleEntityV2 rule, string question)
        {
            question = RobotRuleEntityV2.NormalizeQuestionString(question);
            return new RuleQuestionTestResult
            {
                IsMatchRuleQuestion = rule.GetQuestionMatchScore(question) == 1,
                PatternMatchDescs = rule.MatchString(question).Split(new[] { "\r\n" }, System.StringSplitOptions.None).ToList(),
            };
        }

        /// <summary>One of the rule's answers, picked at random; null when it has none.</summary>
        public static AnswerWithImage xGetOneRandomAnswer(this RobotRuleEntityV2 rule)
        {
            return rule.GetAnswersV3().xRandomSelectOneItem();
        }

        /// <summary>The goods a rule is tied to: a V2 rule stores none, so it fits every goods context.</summary>
        public static HashSet<long> GetGoodsNumiids(this RobotRuleEntityV2 rule) => null;

        /// <summary>The goods categories a rule is tied to: a V2 rule stores none.</summary>
        public static HashSet<long> GetGoodsCatIds(this RobotRuleEntityV2 rule) => null;
    }
}
