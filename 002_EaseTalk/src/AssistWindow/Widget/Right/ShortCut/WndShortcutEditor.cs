using System;
using System.Windows;
using System.Windows.Controls;
using EaseTalk.Common;
using EaseTalk.Common.Windows;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Core;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    /// <summary>
    /// Edits one phrase: its code, title and text. The callback gets the phrase with the values
    /// set on OK (the tree saves it) and null on cancel.
    /// </summary>
    public class WndShortcutEditor : EtWindow
    {
        private readonly TextBox _tbCode = new TextBox { Margin = new Thickness(0, 2, 0, 6) };
        private readonly TextBox _tbTitle = new TextBox { Margin = new Thickness(0, 2, 0, 6) };
        private readonly TextBox _tbText = new TextBox { Margin = new Thickness(0, 2, 0, 6), AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 120, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        private readonly ShortcutEntity _shortcut;
        private ShortcutEntity _result;

        private WndShortcutEditor(ShortcutEntity shortcut, string title)
        {
            _shortcut = shortcut;
            Title = title;
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            _tbCode.Text = shortcut.Code ?? "";
            _tbTitle.Text = shortcut.Title ?? "";
            _tbText.Text = shortcut.Text ?? "";
            var btnOk = new Button { Content = "确定", MinWidth = 75, IsDefault = true, Margin = new Thickness(0, 0, 6, 0) };
            btnOk.Click += (s, e) => Ok();
            var btnCancel = new Button { Content = "取消", MinWidth = 75, IsCancel = true };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btnOk);
            buttons.Children.Add(btnCancel);
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = "快捷编码" });
            panel.Children.Add(_tbCode);
            panel.Children.Add(new TextBlock { Text = "标题" });
            panel.Children.Add(_tbTitle);
            panel.Children.Add(new TextBlock { Text = "内容" });
            panel.Children.Add(_tbText);
            panel.Children.Add(buttons);
            Content = panel;
            Loaded += (s, e) => _tbText.Focus();
        }

        private void Ok()
        {
            if (string.IsNullOrWhiteSpace(_tbText.Text))
            {
                myShowError("内容" + UIText.EmptyInputNotAllowed, Title);
                return;
            }
            _shortcut.Code = _tbCode.Text;
            _shortcut.Title = _tbTitle.Text;
            _shortcut.Text = _tbText.Text;
            _result = _shortcut;
            Close();
        }

        private static void Show(ShortcutEntity shortcut, string title, string seller, Window owner, Action<EaseTalkTreeNode> callback)
        {
            var wnd = new WndShortcutEditor(shortcut, title);
            wnd.WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            wnd.ShowWnd(seller, owner, () => callback?.Invoke(wnd._result), true);
        }

        /// <summary>A new phrase under the catalog parentId.</summary>
        public static void CreateNew(string parentId, string dbAccount, string seller, Window owner, Action<EaseTalkTreeNode> callback)
        {
            var shortcut = EntityHelper.Create<ShortcutEntity>(dbAccount);
            shortcut.ParentId = parentId;
            Show(shortcut, "新建短语", seller, owner, callback);
        }

        /// <summary>The phrase is changed only on OK.</summary>
        public static void Edit(ShortcutEntity shortcut, string seller, string dbAccount, Window owner, Action<EaseTalkTreeNode> callback)
        {
            Show(shortcut, "编辑短语", seller, owner, callback);
        }
    }
}
