using System;
using System.Windows;
using ErenLib;
using EaseTalk.Options.HotKey;

namespace EaseTalk.AssistWindow.NotifyIcon
{
    /// <summary>
    /// The program's main window: never seen, it hosts the tray icon. Loading it starts the
    /// background services; the tray's exit item ends them and shuts the program down.
    /// </summary>
    public class WndNotifyIcon : Window
    {
        private static WndNotifyIcon _inst;

        public static WndNotifyIcon Inst
        {
            get
            {
                if (_inst == null) _inst = new WndNotifyIcon();
                return _inst;
            }
        }

        private CtlNotifyIcon _ctlNotifyIcon;

        private WndNotifyIcon()
        {
            // Application.Run shows the window; this keeps it off the screen and the taskbar.
            Width = 0;
            Height = 0;
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = false;
            ShowActivated = false;
            Loaded += WndNotifyIcon_Loaded;
        }

        private void WndNotifyIcon_Loaded(object sender, RoutedEventArgs e)
        {
            Hide();
            _ctlNotifyIcon = new CtlNotifyIcon();
            _ctlNotifyIcon.ExitClicked += CtlNotifyIcon_ExitClicked;
            AppStartInitiator.Init();
            HotKeyHelper.Start();
        }

        private void CtlNotifyIcon_ExitClicked(object sender, EventArgs e)
        {
            try
            {
                AppCloseEnder.End();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            _ctlNotifyIcon.Dispose();
            Application.Current.Shutdown();
        }
    }
}
