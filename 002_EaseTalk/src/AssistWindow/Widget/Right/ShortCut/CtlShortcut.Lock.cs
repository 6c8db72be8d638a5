using System.Windows.Controls;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    /// <summary>
    /// The shortcut panel's part for the shop's shortcut lock (ShortcutLockHelper): the lock box
    /// that shows the shop's lock state, and the reload after the locked set was imported.
    /// </summary>
    public partial class CtlShortcut
    {
        /// <summary>Checked while the shop's team shortcuts are locked on the server.</summary>
        internal CheckBox cbLocked = new CheckBox { Content = "锁定" };

        /// <summary>
        /// Reloads what the panel shows from the store, after the team set was replaced. The
        /// panel's shortcut tree is not built in this stand-in, so there is nothing to reload.
        /// </summary>
        internal void ReInitControlEx()
        {
        }
    }
}
