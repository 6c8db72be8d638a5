using System;
using System.Windows;
using System.Windows.Controls;
using EaseTalk.Common.Account;
using EaseTalk.Common.Windows;

namespace EaseTalk.Robot.Rule
{
    /// <summary>
    /// Picks a catalog of the seller's rule tree (for the catalog of a rule in WndRuleEditor).
    /// </summary>
    public class WndRuleCatalogSelector : EtWindow
    {
        private readonly CtlRuleSelector _ctlRule = new CtlRuleSelector();
        private string _result;

        private WndRuleCatalogSelector()
        {
            Title = "选择规则目录";
            Width = 400;
            Height = 500;
            var btnOk = new Button { Content = "确定", MinWidth = 75, Margin = new Thickness(0, 0, 6, 0) };
            btnOk.Click += (s, e) => Select();
            var btnCancel = new Button { Content = "取消", MinWidth = 75, IsCancel = true };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 6, 0, 0) };
            buttons.Children.Add(btnOk);
            buttons.Children.Add(btnCancel);
            var panel = new DockPanel { Margin = new Thickness(6) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(_ctlRule);
            Content = panel;
            _ctlRule.EvSelect += (s, e) => Select();
        }

        private void Select()
        {
            var id = _ctlRule.GetTvRuleSelectedItem(true);
            if (string.IsNullOrEmpty(id)) return;
            _result = id;
            Close();
        }

        /// <summary>
        /// Shows the seller's rule catalogs; callback gets the id of the chosen catalog, or null
        /// when none was chosen. lastCatalogId is the catalog chosen last time.
        /// </summary>
        public static void Select(string lastCatalogId, string seller, Window owner, Action<string> callback)
        {
            var wnd = new WndRuleCatalogSelector();
            wnd._ctlRule.Init(seller, AccountHelper.GetDbAccount(seller));
            wnd.SetSellerAndModalPositionInit(seller, owner, () => callback(wnd._result));
        }
    }
}
