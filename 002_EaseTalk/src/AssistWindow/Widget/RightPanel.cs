using System.Windows.Controls;

namespace EaseTalk.AssistWindow.Widget
{
    /// <summary>
    /// Stand-in for the assist window's right panel (its goods, order, logistics and shortcut tabs
    /// are not in the build yet): the member the key wizard calls. With no tab built, there is no
    /// TOP data on it to reload.
    /// </summary>
    public partial class RightPanel : UserControl
    {
        /// <summary>Reloads what the panel shows from TOP after the seller's session key changed.</summary>
        public void RefreshAfterUpdateSsk()
        {
        }
    }
}
