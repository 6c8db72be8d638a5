using System;
using System.Drawing;
using System.Windows.Forms;
using EaseTalk.AssistWindow.NotifyIcon.MenuCreator;

namespace EaseTalk.AssistWindow.NotifyIcon
{
    /// <summary>
    /// The tray icon and its context menu. HelpMenuCreator fills the help menu; the last item
    /// ends the program through ExitClicked.
    /// </summary>
    public class CtlNotifyIcon : IDisposable
    {
        private readonly System.Windows.Forms.NotifyIcon _notifyIcon;
        private readonly ContextMenuStrip _menu;

        public event EventHandler ExitClicked;

        public CtlNotifyIcon()
        {
            _menu = new ContextMenuStrip();
            _notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = SystemIcons.Application,
                Text = "EaseTalk",
                ContextMenuStrip = _menu,
                Visible = true
            };
            HelpMenuCreator.Create(this);
            _menu.Items.Add(GetMenuSep());
            _menu.Items.Add(CreateItem("退出", (s, e) => ExitClicked?.Invoke(this, EventArgs.Empty)));
        }

        internal ToolStripMenuItem AddHelpMenu()
        {
            var menu = new ToolStripMenuItem("帮助");
            _menu.Items.Add(menu);
            return menu;
        }

        internal ToolStripMenuItem CreateItem(string text, EventHandler onClick)
        {
            return new ToolStripMenuItem(text, null, onClick);
        }

        internal ToolStripSeparator GetMenuSep()
        {
            return new ToolStripSeparator();
        }

        public void Dispose()
        {
            // Hiding first takes the icon out of the tray at once instead of when the mouse next
            // passes over it.
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            _menu.Dispose();
        }
    }
}
