using EaseTalk.AssistWindow.Widget.Right.ShortCut;

namespace EaseTalk.AssistWindow.Widget
{
    public partial class RightPanel
    {
        /// <summary>The shortcut tab (快捷短语).</summary>
        internal CtlShortcut shortcut = new CtlShortcut();
    }
}
