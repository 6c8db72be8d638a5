using System.Windows.Controls;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    /// <summary>
    /// The assist window's shortcut panel. The tree store's clean-up names it as the panel that asks
    /// (TreeDbAccessor.CheckDeleteShortCut); the panel's own members come with the files that use them.
    /// </summary>
    public partial class CtlShortcut : UserControl
    {
    }
}
