/*
 * Dialog for picking a knowledge rule, built in one of three modes by its private constructors:
 * choosing a rule id, choosing a rule pattern together with its database account, or attaching a
 * given trigger question to a chosen rule. The static Show methods create the window, show it near
 * the mouse and pass its Result fields to the caller's callback. On load, the embedded ctlPub
 * control is initialised with the seller's database account, and its select event is routed to the
 * select button.
 */
namespace EaseTalk.Robot.Rule {
  using EaseTalk.Common;
  using EaseTalk.Common.Account;
  using EaseTalk.Common.Windows;
  using ErenLib.Extensions;
  using ErenLib.Wpf.Extensions;
  using System;
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// WndRuleSelector.xaml 的交互逻辑
  /// </summary>
  public partial class WndRuleSelector : EtWindow {
    private WndRuleSelector() {
      InitializeComponent();
      this.ctlPub.EvSelect += CtlPub_AppendButtonClicked;
    }
    private bool _showRulePattern;

    /// <summary>
    /// Passing true selects pattern mode, in which btnSelect_Click also records the control's
    /// database account.
    /// </summary>
    private WndRuleSelector(bool showRulePattern) : this() {
      _showRulePattern = showRulePattern;
      if (showRulePattern) {
        this.Title = "专有知识";
      }
      else {
        this.Title = "公共知识";
      }
    }

    private string _question;

    /// <summary>
    /// This is question-append mode. The select buttons are hidden in favour of the append buttons
    /// and a context menu on the rule list. _showRulePattern stays false, so the control loads in
    /// rule-id mode.
    /// </summary>
    private WndRuleSelector(string question) : this() {
      this.Title = "自动应答";
      _question = question;
      this.tblkAppend.xAppendText("已选触发语：" + question, null);
      this.spnQuestion.Visibility = Visibility.Visible;
      this.spnAppendToRuleButtons.Visibility = Visibility.Visible;
      this.spnSelectButtons.Visibility = Visibility.Collapsed;
      var cm = new ContextMenu();
      var mi = new MenuItem() {
        Header = "编辑知识",
      };
      // Both menu items share the add-button handlers, so each adds _question to the rule before
      // closing; editing also opens the rule editor.
      mi.Click += Mi_Click1;
      cm.Items.Add(mi);
      mi = new MenuItem() {
        Header = "测试知识",
      };
      mi.Click += Mi_Click;
      cm.Items.Add(mi);
      this.ctlPub.ContextMenu = cm;
    }

    private void CtlPub_AppendButtonClicked(object sender, EventArgs e) {
      this.btnSelect.xPerformClick();
    }
    private void EtWindow_Loaded(object sender, RoutedEventArgs e) {
      var account = AccountHelper.GetDbAccount(this.Seller);
      this.ctlPub.Init(this.Seller, account, _showRulePattern);
    }

    public static void Test() {

    }

    public static void ShowDialog(string seller,Window owner,Action<string> callback) {
      var wnd = new WndRuleSelector(false);
      wnd.ShowDialogNearMouse(seller,owner,()=> {
        callback(wnd.Result);
      });
    }

    public static void ShowDialogWithDbAccount(string seller, Window owner, Action<string,string> callback) {
      var wnd = new WndRuleSelector(true);
      wnd.ShowDialogNearMouse(seller, owner, () => {
        callback(wnd.DbAccountOfResult,wnd.Result);
      });
    }

    public static void ShowDialogFromQuestionAppend(string question,string seller, Window owner,Action callback) {
      var wnd = new WndRuleSelector(question);
      wnd.ShowDialogNearMouse(seller, owner, callback);
    }

    public string Result;
    public string DbAccountOfResult;

    /// <summary>
    /// Clears Result before closing, so the callback receives null.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e) {
      this.Result = null;
      this.Close();
    }

    /// <summary>
    /// The window closes only when the control returns a non-empty selection. Otherwise it stays
    /// open, and Result keeps the empty value just read.
    /// </summary>
    private void btnSelect_Click(object sender, RoutedEventArgs e) {
      var ctl = this.ctlPub;

      if (_showRulePattern) {
        this.Result = ctl.GetTvRuleSelectedItem(true);
        this.DbAccountOfResult = ctl.DbAccount;
        if (!String.IsNullOrEmpty(this.Result)) {
          this.Close();
        }
      }
      else {
        this.Result = ctl.GetSelectedRuleId(true);
        if (!String.IsNullOrEmpty(this.Result)) {
          this.Close();
        }
      }
    }

    private string GetSelectedQuestion() {
      var ctl = this.ctlPub;
      return ctl.GetSelectedRuleId(true);
    }

    private void Mi_Click(object sender, RoutedEventArgs e) {
      this.OnMi_Click(false);
    }
    /// <summary>
    /// Does nothing while no rule is selected. The window is closed before the editor opens, so the
    /// editor is given this window's Owner.
    /// </summary>
    private void OnMi_Click(bool showAndEditRule) {
      var question = this.GetSelectedQuestion();

      if (!question.xIsNullOrEmptyOrSpace()) {
        AppendSelectedQustionToRuleQuestionPatterns(question);
        this.Close();
        if(showAndEditRule) {
          WndRuleEditor.OpenForView(RobotRuleEntityEx.GetRule(question), this.Seller, this.Owner, null);
        }
      }
    }

    /// <summary>
    /// Removes the first existing copy of _question and reinserts it at the front, then saves the
    /// rule. For example, [a, q, b] becomes [q, a, b], and [a, b] becomes [q, a, b].
    /// </summary>
    private void AppendSelectedQustionToRuleQuestionPatterns(string question) {
      var rule = RobotRuleEntityEx.GetRule(question);
      var qpList = rule.GetQuestionPatterns();
      qpList.Remove(_question);
      qpList.Insert(0, _question);
      rule.SetQuestionPatterns(qpList);
      DbHelper.SaveOneRecord(rule);
    }

    private void Mi_Click1(object sender, RoutedEventArgs e) {
      OnMi_Click(true);
    }
  }

}
