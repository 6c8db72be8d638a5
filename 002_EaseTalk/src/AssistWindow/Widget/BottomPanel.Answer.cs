using EaseTalk.AssistWindow.Widget.Bottom;

namespace EaseTalk.AssistWindow.Widget
{
    public partial class BottomPanel
    {
        internal CtlAnswer ctlAnswer = new CtlAnswer();
    }
}
