using System.Windows.Controls;
using EaseTalk.Common.Account;
using EaseTalk.Common.TreeviewHelper;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    /// <summary>
    /// The assist window's shortcut panel (快捷短语): the shop's team phrases and the seller's own, as
    /// trees that are edited in place (ShortcutTreeviewController); a double-clicked phrase goes into
    /// the chat input box. Its lock box shows the shop's shortcut lock (ShortcutLockHelper), its menu
    /// exports, imports and restores the phrases (CtlShortcut.Menu.cs).
    /// </summary>
    public partial class CtlShortcut : UserControl
    {
        private readonly CtlTreeView _tvTeam = new CtlTreeView();
        private readonly CtlTreeView _tvMine = new CtlTreeView();
        private readonly TabControl _tabs = new TabControl();
        private ChatDesk _desk;

        public CtlShortcut()
        {
            _tabs.Items.Add(new TabItem { Header = "团队", Content = _tvTeam });
            _tabs.Items.Add(new TabItem { Header = "个人", Content = _tvMine });
            InitMenu();
            var panel = new DockPanel();
            DockPanel.SetDock(menu, Dock.Top);
            DockPanel.SetDock(cbLocked, Dock.Top);
            panel.Children.Add(menu);
            panel.Children.Add(cbLocked);
            panel.Children.Add(_tabs);
            Content = panel;
            _tvTeam.EvDoubleClickLeafNode += (s, e) => UseShortcut(_tvTeam);
            _tvMine.EvDoubleClickLeafNode += (s, e) => UseShortcut(_tvMine);
            cbLocked.Click += (s, e) => cbLocked.IsChecked = cbLocked.IsChecked == true
                ? ShortcutLockHelper.TurnLock(_desk.Seller) : !ShortcutLockHelper.TurnUnLock(_desk.Seller);
        }

        /// <summary>Shows the phrases of the desk's seller.</summary>
        public void Init(ChatDesk desk)
        {
            _desk = desk;
            ReInitControlEx();
        }

        private void UseShortcut(CtlTreeView tv)
        {
            if (tv.GetBoundDataCtx(tv.tvMain.SelectedItem as TreeViewItem) is ShortcutEntity shortcut)
            {
                ShortcutHelper.SendShortcut(shortcut, _desk, false, false);
            }
        }
    }
}
