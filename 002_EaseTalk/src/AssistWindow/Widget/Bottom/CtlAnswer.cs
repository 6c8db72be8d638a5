using System.Windows.Controls;

namespace EaseTalk.AssistWindow.Widget.Bottom
{
    /// <summary>
    /// Stand-in for the assist window's answer list (not in the build yet): the member the OCR chat
    /// reading calls. No answer list is built, so it is never busy updating.
    /// </summary>
    public partial class CtlAnswer : UserControl
    {
        /// <summary>The answer list is being refilled; the chat reading waits meanwhile.</summary>
        public bool IsUpdateAnswerBusy { get; set; }
    }
}
