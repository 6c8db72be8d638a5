namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    /// <summary>
    /// The smart-answer helper's names for the term frequencies.
    /// </summary>
    public partial class TfOfQas
    {
        public double GetTfValue(string word) => GetTf(word);

        public double GetTfValue(string word, int idx) => GetTf(word, idx);
    }
}
