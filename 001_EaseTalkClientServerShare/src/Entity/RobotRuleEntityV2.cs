using System.Collections.Generic;
using System.Linq;
using ErenLib.Db.Sqlite;
using Newtonsoft.Json;

namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// A keyword rule of the robot's second and third generation: its intention, and its
    /// questions, keyword patterns and answers kept as JSON (V2 forms and the V3 forms they are
    /// converted to).
    /// </summary>
    public class RobotRuleEntityV2 : EaseTalkTreeNode
    {
        private string _intention;
        [NotNull]
        public string Intention
        {
            get { return _intention; }
            set { SetValue(ref _intention, value); }
        }

        private string _questionsJson;
        public string QuestionsJson
        {
            get { return _questionsJson; }
            set { SetValue(ref _questionsJson, value); }
        }

        private string _patternsJson;
        public string PatternsJson
        {
            get { return _patternsJson; }
            set { SetValue(ref _patternsJson, value); }
        }

        private string _answersJson;
        public string AnswersJson
        {
            get { return _answersJson; }
            set { SetValue(ref _answersJson, value); }
        }

        private string _patternsJsonV3;
        public string PatternsJsonV3
        {
            get { return _patternsJsonV3; }
            set { SetValue(ref _patternsJsonV3, value); }
        }

        private string _answersJsonV3;
        public string AnswersJsonV3
        {
            get { return _answersJsonV3; }
            set { SetValue(ref _answersJsonV3, value); }
        }
            /// <summary>The questions the rule was made from (V2 JSON: a list of strings); null when none.</summary>
        public List<string> GetQuestions()
        {
            if (string.IsNullOrEmpty(QuestionsJson)) return null;
            return JsonConvert.DeserializeObject<List<string>>(QuestionsJson);
        }

        public void SetQuestions(List<string> slist)
        {
            QuestionsJson = JsonConvert.SerializeObject(slist);
        }

        /// <summary>The V2 keyword patterns: each pattern is the keywords that must all be in a question; null when none.</summary>
        public IEnumerable<RuleKeyword[]> GetPatterns()
        {
            if (string.IsNullOrEmpty(PatternsJson)) return null;
            return JsonConvert.DeserializeObject<List<RuleKeyword[]>>(PatternsJson);
        }

        /// <summary>The V2 answers (plain texts); null when none.</summary>
        public List<string> GetAnswers()
        {
            if (string.IsNullOrEmpty(AnswersJson)) return null;
            return JsonConvert.DeserializeObject<List<string>>(AnswersJson);
        }

        public void SetPatternsV3(QuestionPattern[] patterns)
        {
            PatternsJsonV3 = JsonConvert.SerializeObject(patterns);
        }

        public void SetAnswersV3(List<AnswerWithImage> answers)
        {
            AnswersJsonV3 = JsonConvert.SerializeObject(answers);
        }
            public List<AnswerWithImage> GetAnswersV3()
        {
            if (string.IsNullOrEmpty(AnswersJsonV3)) return null;
            return JsonConvert.DeserializeObject<List<AnswerWithImage>>(AnswersJsonV3);
        }

        public QuestionPattern[] GetPatternsV3()
        {
            if (string.IsNullOrEmpty(PatternsJsonV3)) return null;
            return JsonConvert.DeserializeObject<QuestionPattern[]>(PatternsJsonV3);
        }

        /// <summary>A buyer question in the form rules compare: the same as the V1 rules' texts.</summary>
        public static string NormalizeQuestionString(string question)
        {
            return RobotRuleEntity.NormalizeString(question);
        }

        /// <summary>A line of a buyer question in the form rules compare.</summary>
        public static string NormalizeString(string txt) => NormalizeQuestionString(txt);

        /// <summary>
        /// How the (normalized) question matches the rule, one line a step: the same text as one of
        /// its questions, or the V3 patterns whose every keyword (or one of its synonyms) is in it.
        /// </summary>
        public string MatchString(string question)
        {
            var lines = new List<string>();
            var questions = GetQuestions() ?? new List<string>();
            if (questions.Any(q => NormalizeQuestionString(q) == question))
            {
                lines.Add("问题完全匹配：" + question);
            }
            foreach (var pattern in GetPatternsV3() ?? new QuestionPattern[0])
            {
                var keywords = pattern.Keywords ?? new RuleKeyword[0];
                var missing = keywords.Where(k => !KeywordOrSynonyms(k).Any(w => question.Contains(w))).Select(k => k.Keyword).ToList();
                var text = string.Join(" ", keywords.Select(k => k.Keyword));
                lines.Add(missing.Count == 0 && keywords.Length > 0 ? "关键词匹配：" + text : $"关键词不匹配：{text}（缺少：{string.Join(" ", missing)}）");
            }
            if (lines.Count == 0)
            {
                lines.Add("规则没有问题和关键词。");
            }
            return string.Join("\r\n", lines);
        }

        private static IEnumerable<string> KeywordOrSynonyms(RuleKeyword k)
        {
            var words = new List<string> { k.Keyword };
            if (!string.IsNullOrEmpty(k.SynonymCsv)) words.AddRange(k.SynonymCsv.Split(','));
            return words.Select(NormalizeQuestionString).Where(w => !string.IsNullOrEmpty(w));
        }
    }
}
