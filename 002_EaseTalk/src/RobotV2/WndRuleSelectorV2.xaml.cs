/*
 * A WPF window around the rule-selector control ctlPub, with two modes. The public constructor
 * opens a pick mode: the chosen rule key goes into Result, and the static Show overloads pass it
 * to their callback once ShowV2 reports the window closed. The private constructor takes a
 * question and opens an append mode instead. In append mode, the question is moved to the front of
 * the selected rule's question list, the rule is saved, and the rule editor may then open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EaseTalkClientServerShare.Entity;
using ErenLib.Extensions;
using ErenLib.Wpf.Extensions;
using EaseTalk.Common.Account;
using EaseTalk.Common.Windows;
using EaseTalk.Robot.Rule.QaCiteTableV2;
using RuleEditor = EaseTalk.RobotV2.RuleEditor;


namespace EaseTalk.RobotV2;

public partial class WndRuleSelectorV2 : EtWindow
{
    /// <summary>
    /// Set only by the private constructor, so it stays null in pick mode.
    /// </summary>
    private readonly string _question;
    public string? Result;
    public string? DbAccountOfResult;

    public WndRuleSelectorV2()
    {
        InitializeComponent();
        // Double-clicking an item in the list acts the same as pressing the Select button.
        ctlPub.DoubleClicked += (_, _) =>
        {
            btnSelect.PerformClick();
        };
    }

    private WndRuleSelectorV2(string question):this() 
    {
        Title = "添加知识库";
        _question = question;
        // Append mode replaces the select buttons with the append buttons.
        spnAppendToRuleButtons.Visibility = Visibility.Visible;
        spnSelectButtons.Visibility = Visibility.Collapsed;

        var contextMenu = new ContextMenu();
        var itemNormal = new MenuItem()
        {
            Header = "添加到选择的知识库",
        };
        itemNormal.Click += (_, _) =>
        {
            ClickButtonOptionalEdit(false);
        };
        contextMenu.Items.Add(itemNormal);

        itemNormal = new MenuItem()
        {
            Header = "添加到选择的知识库 （编辑）",
        };
        itemNormal.Click += (_, _) =>
        {
          ClickButtonOptionalEdit(true);
        };
        contextMenu.Items.Add(itemNormal);

        ctlPub.ContextMenu = contextMenu;
    }

    private void EtWindow_Loaded(object sender, RoutedEventArgs e)
    {
        var account = AccountHelper.GetAccountOfSeller(Seller);

        ctlPub.Init(Seller,account);
    }

    public static void Test()
    {
    }

    /// <summary>
    /// 显示选择规则窗口，CtlRuleSelectorV2 中获取
    /// </summary>
    public static void Show(string account, Window? owner, Action<string?> callback)
    {
        var wnd = new WndRuleSelectorV2();
        wnd.ShowV2(account, owner, () =>
        {
            // Result is read when the callback runs, so it is null if the window was cancelled.
            callback(wnd.Result);
        },false);
    }

    /// <summary>
    /// 显示选择规则窗口，账户#关键字是返回的选择结果
    /// </summary>
    public static void Show(string account, Window? owner, Action<string?,string?> callback)
    {
        var wnd = new WndRuleSelectorV2();
        wnd.ShowV2(account, owner, () =>
        {
            callback(wnd.DbAccountOfResult,wnd.Result);
        }, false);
    }
    public static void Show(string question,string appendToAccount, Window? owner, Action callback)
    {
        var wnd = new WndRuleSelectorV2(question);
        wnd.ShowV2(appendToAccount, owner, callback, false);
    }

    private void ClickButton(object sender, RoutedEventArgs e)
    {
        // Clearing Result makes the callback receive null for a cancel.
        Result = null;
        Close();
    }

    private void ClickButtonSelect(object sender, RoutedEventArgs e)
    {
        var ctl = ctlPub;
        Result = ctl.GetSelectValue(true);
        // The window stays open while nothing is selected.
        if (!string.IsNullOrEmpty(Result))
        {
            Close();
        }
    }

    private string? GetSelectedValue()
    {
        var ctl = ctlPub;
        return ctl.GetSelectValue(true);
    }

    private void ClickButtonAppendToRuleAndCreating(object sender, RoutedEventArgs e)
    {
        ClickButtonOptionalEdit(true);
    }

    private void ClickButtonOptionalEdit(bool isToCreating)
    {
        var selectedValue = GetSelectedValue();//要添加问题的规则的关键字 
        // An empty or whitespace-only key does nothing, and the window stays open.
        if (!selectedValue.IsNullOrEmptyOrSpace())
        {
            AppendQuestionToRule(selectedValue);
            Close();

            if (isToCreating)
            {
                // The editor reloads the rule from its key, so it shows the question that was just
                // appended.
                RuleEditor.WndRuleEditorV2.Show(RobotRuleEntityV2Ex.LoadForQAFromKey(selectedValue!)!, Seller, Owner);
            }
        }
    }

    private void AppendQuestionToRule(string? selectedValue)
    {
        var entity = RobotRuleEntityV2Ex.LoadForQAFromKey(selectedValue!)!;
        var list = entity.GetQuestions()??new List<string>();
        // Remove drops only the first copy. For example, [a, q, b] becomes [q, a, b].
        list.Remove(_question);//先移除重复的，放到前面
        list.Insert(0,_question);
        entity.SetQuestions(list);
        // The rule is saved first, then registered in the cite table.
        RobotRuleEntityV2Ex.TryUpdateToDbJson(entity);
        CiteTableManagerV2.AddOrUpdateRule(entity);
    }

    private void ClickButtonAppendToRuleNoCreating(object sender, RoutedEventArgs e)
    {
        ClickButtonOptionalEdit(false);
    }
    

}
