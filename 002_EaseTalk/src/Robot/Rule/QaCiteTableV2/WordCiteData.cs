namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    /// <summary>
    /// One word's entry in an account's cite table; Qas is attached by the smart-answer helper on
    /// first use.
    /// </summary>
    public class WordCiteData
    {
        public SmartAnswerWordCiteData Qas;
    }
}
