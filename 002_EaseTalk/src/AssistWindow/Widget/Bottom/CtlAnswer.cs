using System.Windows.Controls;

namespace EaseTalk.AssistWindow.Widget.Bottom
{
    /// <summary>
    /// The assist window's answer list (lbAnswers): the shortcuts a typed command finds, or the goods
    /// found for the input box's text.
    /// </summary>
    public partial class CtlAnswer : UserControl
    {
        /// <summary>The answer list is being refilled; the chat reading waits meanwhile.</summary>
        public bool IsUpdateAnswerBusy { get; set; }

        public CtlAnswer()
        {
            Content = lbAnswers;
        }
    }
}
