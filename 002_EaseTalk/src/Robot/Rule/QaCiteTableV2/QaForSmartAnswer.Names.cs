using System.Collections.Generic;

namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    /// <summary>
    /// The smart-answer helper's names for the merged QA's answers and question words.
    /// </summary>
    public partial class QaForSmartAnswer
    {
        public AnswerV2[] GetUnsortedAnswers() => GetAllAnswers();

        /// <summary>Rebuilds the term frequencies and gives the question's words, the ones the QA is indexed under.</summary>
        public HashSet<string> GetQuestSplitWordsSet()
        {
            BuildTfHelper();
            return new HashSet<string>(TfHelper.QuestionWords);
        }
    }
}
