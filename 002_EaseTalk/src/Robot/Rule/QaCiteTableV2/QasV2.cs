/*
 * Holds a group of question texts and the answers recorded for them, built from a chat
 * question/answer pair. New answers are merged in: an answer whose converted text matches an
 * existing one updates that entry, otherwise it is appended. When the list grows past ten, it is
 * trimmed by use count and recency. Updated compares the answer count, the summed use counts and
 * the latest speak time against an older copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ErenLib.Extensions;

namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    public partial class QasV2
    {
        public string[] Questions;
        public AnswerV2[] Answers;

        /// <summary>
        /// Gives DateTime.MinValue when there are no answers, so an empty group compares as oldest.
        /// </summary>
        public DateTime LastestAnswerTime
        {
            get
            {
                var time = DateTime.MinValue;
                if (Answers != null && Answers.Length > 0)
                {
                    time = Answers.Max(x => x.SpeakTime);
                }
                return time;
            }
        }

        /// <summary>
        /// Returns true for a null old copy, or when any of the three summary values differ; edits
        /// that leave all three unchanged are not detected.
        /// </summary>
        public bool Updated(QasV2 oldQa)
        {
            if (oldQa != null && Answers.Length == oldQa.Answers.Length && AnswersUpdateCount == oldQa.AnswersUpdateCount && LastestAnswerTime == oldQa.LastestAnswerTime)
            {
                return false;
            }
            return true;
        }

        public int AnswersUpdateCount
        {
            get
            {
                return Answers.Sum(x => x.UseCount);
            }
        }

        private const int MaxAnswerCount = 10;

        public QasV2()
        {

        }

        public QasV2(HistoryChatRecord.QuestionAnswerPair pair)
        {
            // Statements whose message is null, empty or whitespace are dropped before the texts
            // are kept.
            Questions = pair.QuestionStaments.Where(s => !s.Message.xIsNullOrEmptyOrSpace()).Select(s => s.Message).ToArray();
            Answers = new AnswerV2[] { new AnswerV2(pair) };
        }

        public string GetQuestionString()
        {
            return GetQuestionString(Questions);
        }

        public static string GetQuestionString(string[] qArr)
        {
            return qArr.xToString(Environment.NewLine, true);
        }
        /// <summary>
        /// 自动判断是更新还是添加
        /// </summary>
        internal bool AddAnswer(AnswerV2 answer, bool dropsWhile = true)
        {
            var issuccess = true;
            var findResult = FindAnswer(answer);

            if (findResult == null)
            {
                UpdateAnswer(answer, dropsWhile);
            }
            else
            {
                findResult.UpdateAnswer(answer);
            }

            return issuccess;
        }

        /// <summary>
        /// With 10 answers held and dropsWhile set, the 11th is added, then all 11 are sorted by
        /// UseCount and then SpeakTime, both descending, and the first 10 are kept, so the new
        /// answer can be dropped at once.
        /// </summary>
        private void UpdateAnswer(AnswerV2 answer, bool dropsWhile)
        {
            var list = new List<AnswerV2>(Answers);
            list.Add(answer);

            if (dropsWhile && list.Count > MaxAnswerCount)
            {
                Answers = list.OrderByDescending(x => x.UseCount).ThenByDescending(x => x.SpeakTime).Take(MaxAnswerCount).ToArray();
            }
            else
            {
                Answers = list.ToArray();
            }
        }

        private AnswerV2 FindAnswer(AnswerV2 answer)
        {
            var newAnswerText = ConvertToAnswerText(answer.Answer);

            // Both sides go through the same conversion, so stored answers whose converted text
            // equals the new one count as the same answer.
            return Answers.FirstOrDefault(a => ConvertToAnswerText(a.Answer) == newAnswerText);
        }

        private string ConvertToAnswerText(string[] answerTexts)
        {
            return EaseTalkClientServerShare.UniformedString.Convert(answerTexts.xToString(Environment.NewLine, true)).Text;
        }
    }
}
