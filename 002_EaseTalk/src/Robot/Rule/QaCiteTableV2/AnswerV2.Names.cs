namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    /// <summary>
    /// QasV2.AddAnswer's name for merging the same answer in.
    /// </summary>
    public partial class AnswerV2
    {
        public void UpdateAnswer(AnswerV2 o) => Merge(o);
    }
}
