using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EaseTalk.Common.Windows
{
    /// <summary>
    /// Asks for one line of text: a prompt, a box with the old value, and OK / cancel. The
    /// validator gives a message that keeps the window open while the text is wrong (null: right).
    /// The callback gets the text on OK and null on cancel.
    /// </summary>
    public class WndInput : EtWindow
    {
        private readonly TextBox _tbox = new TextBox { Margin = new Thickness(0, 4, 0, 4) };
        private readonly TextBlock _tblkError = new TextBlock { Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap };
        private readonly Func<string, string> _validator;
        private string _result;

        private WndInput(string title, string prompt, string old, Func<string, string> validator)
        {
            Title = title;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            _validator = validator;
            _tbox.Text = old ?? "";
            var btnOk = new Button { Content = "确定", MinWidth = 75, IsDefault = true, Margin = new Thickness(0, 0, 6, 0) };
            btnOk.Click += (s, e) => Ok();
            var btnCancel = new Button { Content = "取消", MinWidth = 75, IsCancel = true };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 6, 0, 0) };
            buttons.Children.Add(btnOk);
            buttons.Children.Add(btnCancel);
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = prompt, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(_tbox);
            panel.Children.Add(_tblkError);
            panel.Children.Add(buttons);
            Content = panel;
            Loaded += (s, e) => { _tbox.Focus(); _tbox.SelectAll(); };
        }

        private void Ok()
        {
            var error = _validator?.Invoke(_tbox.Text);
            _tblkError.Text = error ?? "";
            if (error != null) return;
            _result = _tbox.Text;
            Close();
        }

        /// <param name="unused">Passed null by every caller; its meaning in the original is unknown.</param>
        /// <param name="isModal">False shows the window without blocking the owner.</param>
        public static void MyShow(string title, string prompt, Action<string> callback, string old, object unused, Func<string, string> validator, Window owner, bool isModal = true)
        {
            var wnd = new WndInput(title, prompt, old, validator);
            wnd.WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            wnd.ShowWnd(null, owner, () => callback?.Invoke(wnd._result), isModal);
        }
    }
}
