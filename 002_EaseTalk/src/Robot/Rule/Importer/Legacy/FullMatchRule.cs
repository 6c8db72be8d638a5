using System.Collections.Generic;

namespace EaseTalk.Robot.Rule.Importer.Legacy
{
    /// <summary>
    /// A rule of the old version that answers exact questions.
    /// </summary>
    class FullMatchRule
    {
        public List<string> Questions;
        public List<string> Answers;
    }
}
