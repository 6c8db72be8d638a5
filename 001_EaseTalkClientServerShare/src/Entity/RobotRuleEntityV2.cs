using ErenLib.Db.Sqlite;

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
    }
}
