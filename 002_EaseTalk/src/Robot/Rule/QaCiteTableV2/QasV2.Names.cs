using System.Linq;

namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    /// <summary>
    /// The names the cite table and the QA syncer use for QasV2's work.
    /// </summary>
    public partial class QasV2
    {
        /// <summary>
        /// The key QAs asking the same are kept under: the question lines joined and uniformed
        /// (UniformedString, as answers are compared), so case and punctuation do not part them.
        /// </summary>
        public static string GetPsedoHashString(string[] q)
        {
            return EaseTalkClientServerShare.UniformedString.Convert(GetQuestionString(q)).Text;
        }

        public string GetQasKey()
        {
            return GetPsedoHashString(Questions);
        }

        public bool NeedUpdateTo(QasV2 oldQa) => Updated(oldQa);

        /// <summary>Adds the answer, or counts one more use of the same answer.</summary>
        internal bool MergeAnswers(AnswerV2 answer, bool dropsWhile) => AddAnswer(answer, dropsWhile);

        /// <summary>Appends the answer even when the same answer is there (capped at 10).</summary>
        internal void FillOneAnswerWithoutMergeSameAnswer(AnswerV2 answer) => UpdateAnswer(answer, true);

        /// <summary>
        /// A QA with questions and answers can join the local QA of its key (or stand alone when
        /// there is none).
        /// </summary>
        public bool CanBeMergedTo(QasV2 local)
        {
            return Questions?.Any() == true && Answers?.Any() == true && (local == null || local.GetQasKey() == GetQasKey());
        }
    }
}
