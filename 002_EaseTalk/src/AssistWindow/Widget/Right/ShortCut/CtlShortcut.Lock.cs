using System.Windows.Controls;
using EaseTalk.Common.Account;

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

        /// <summary>Reloads the phrase trees from the store, e.g. after the team set was replaced.</summary>
        internal void ReInitControlEx()
        {
            if (_desk == null) return;
            // The team phrases are not changed while the shop has them locked.
            _tvTeam.Init(new ShortcutTreeviewController(AccountHelper.GetPublicDbAccount(_desk.Seller), _desk.Seller),
                canEdit: () => !ShortcutLockHelper.IsShopLocked(_desk.Seller));
            _tvMine.Init(new ShortcutTreeviewController(AccountHelper.GetPrivateDbAccount(_desk.Seller), _desk.Seller));
        }
    }
}
