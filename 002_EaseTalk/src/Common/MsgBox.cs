using System;
using System.Windows;
using ErenLib.Wpf.Extensions;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EaseTalk.Common
{
    /// <summary>
    /// The program's message boxes: a small topmost window with the text, an OK button with a
    /// caller-given label, an optional cancel button, and an optional time after which it closes.
    /// </summary>
    public static partial class MsgBox
    {
        /// <param name="secs">Closes by itself after this many seconds; 0 waits for the user.</param>
        public static void Show(string text, string title = null, int secs = 0)
        {
            ShowDialog(text, title, null, null, secs);
        }

        /// <summary>True when the user clicks okText (null: "确定"); cancelText null shows no cancel button.</summary>
        public static bool Show(string msg, string title, string okText, string cancelText)
        {
            return ShowDialog(msg, title, okText, cancelText, 0);
        }

        public static void Info(string text)
        {
            Show(text, "提示");
        }

        /// <summary>Shown on the UI thread, whichever thread asks.</summary>
        private static bool ShowDialog(string text, string title, string okText, string cancelText, int secs)
        {
            return DispatcherEx.xInvoke(() => ShowDialogInUiThread(text, title, okText, cancelText, secs));
        }

        private static bool ShowDialogInUiThread(string text, string title, string okText, string cancelText, int secs)
        {
            var wnd = new Window
            {
                Title = title ?? "",
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Topmost = true
            };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            var ok = new Button { Content = okText ?? "确定", IsDefault = true, MinWidth = 80, Margin = new Thickness(5) };
            ok.Click += (s, e) => wnd.DialogResult = true;
            buttons.Children.Add(ok);
            if (cancelText != null)
            {
                buttons.Children.Add(new Button { Content = cancelText, IsCancel = true, MinWidth = 80, Margin = new Thickness(5) });
            }
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = text ?? "", TextWrapping = TextWrapping.Wrap, MaxWidth = 500, Margin = new Thickness(5) });
            panel.Children.Add(buttons);
            wnd.Content = panel;
            if (secs > 0)
            {
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(secs) };
                timer.Tick += (s, e) => { timer.Stop(); wnd.Close(); };
                timer.Start();
            }
            return wnd.ShowDialog() == true;
        }
    }
}
