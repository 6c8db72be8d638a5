/*
 * Wraps a history sentence together with the statement and dialog it came from, so callers can
 * reach the text around it.
 */
namespace EaseTalk.HistoryChatRecord
{
    public class HistorySentenceContext
    {
        /// <summary>
        /// An index of zero or more picks that line from MessageLines; the default of -1 returns
        /// the statement's whole Message instead.
        /// </summary>
        public string Sentence { get => IndexOfSentence >= 0 ? ContextStatement.MessageLines[IndexOfSentence] : ContextStatement.Message; }
        public Statement ContextStatement { get; private set; }
        public Dialog ContextDialog { get; private set; }
        public int IndexOfSentence { get; private set; }
        public HistorySentenceContext(Statement statement, Dialog dialog, int index = -1)
        {
            ContextStatement = statement;
            ContextDialog = dialog;
            IndexOfSentence = index;
        }
    }
}
