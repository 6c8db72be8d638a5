/*
 * Combines the SynableQa and LocalQa sets into one view for building term-frequency data.
 * BuildTfHelper merges the two, stores the created TfOfQas in TfHelper and returns the word set
 * that Create reports through its out parameter. GetAllAnswers supplies the combined answers for
 * the merge.
 */
using System.Collections.Generic;
using System.Linq;

namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    public partial class QaForSmartAnswer
    {
        public QasV2 SynableQa;
        public QasV2 LocalQa;
        public TfOfQas TfHelper;

        public HashSet<string> BuildTfHelper()
        {
            HashSet<string> words = null;
            QasV2 merged = GetMergedQa();
            TfHelper = TfOfQas.Create(merged, out words);
            return words;
        }

        /// <summary>
        /// When one side is null the other is returned as is, including null when both are;
        /// otherwise questions come only from SynableQa.
        /// </summary>
        private QasV2 GetMergedQa()
        {
            if (SynableQa == null)
            {
                return LocalQa;
            }
            else if (LocalQa == null)
            {
                return SynableQa;
            }
            else
            {
                QasV2 merged = new QasV2();
                merged.Questions = SynableQa.Questions;
                merged.Answers = GetAllAnswers();
                return merged;
            }
        }

        /// <summary>
        /// Synable answers precede local ones in the concatenation; with only one set present, that
        /// set's own array is returned, not a copy.
        /// </summary>
        public AnswerV2[] GetAllAnswers()
        {
            if (SynableQa == null && LocalQa == null)
            {
                return null;
            }
            else if (SynableQa == null)
            {
                return LocalQa.Answers;
            }
            else if (LocalQa == null)
            {
                return SynableQa.Answers;
            }
            else
            {
                return SynableQa.Answers.Concat(LocalQa.Answers).ToArray();
            }
        }
    }
}
