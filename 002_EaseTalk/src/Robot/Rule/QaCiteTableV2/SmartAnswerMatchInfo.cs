using System.Collections.Generic;
using System.Linq;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    /// <summary>
    /// One candidate answer for a buyer question: from a V2 rule (Rule set) or learned from the
    /// chat history (Qa and Av2 set), with the scores it was ranked by.
    /// </summary>
    public class SmartAnswerMatchInfo
    {
        public AnswerWithImage AnswerWithImg;
        public RobotRuleEntityV2 Rule;
        public QaForSmartAnswer Qa;
        public AnswerV2 Av2;
        /// <summary>1 when a rule matches the whole question; a learned answer stays below 1.</summary>
        public double QuestionMatchScore;
        public double GoodsMatchScore;
        public double OtherMatchScore;
        public bool IsRuleFullMatched;

        /// <summary>
        /// Best first (question match, then goods fit, then use count and recency), candidates that
        /// share no word with the question (score 0) dropped, one item for each answer text, at most
        /// max items.
        /// </summary>
        public static List<SmartAnswerMatchInfo> SortAndRemoveDuplicated(List<SmartAnswerMatchInfo> list, int max)
        {
            var seen = new HashSet<string>();
            return list.Where(x => x.QuestionMatchScore > 0)
                .OrderByDescending(x => x.QuestionMatchScore).ThenByDescending(x => x.GoodsMatchScore).ThenByDescending(x => x.OtherMatchScore)
                .Where(x => seen.Add(x.AnswerWithImg?.Answer ?? ""))
                .Take(max).ToList();
        }
    }
}
