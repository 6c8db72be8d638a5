namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    /// <summary>
    /// An input suggestion: a known question holding what was typed, and its answer.
    /// </summary>
    public class Item4Show
    {
        public string Question;
        public string Answer;
    }
}
