using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.HistoryChatRecord;
using EaseTalk.Robot.Rule;
using EaseTalk.Robot.Rule.Finder;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Wpf.Extensions;

namespace EaseTalk.AssistWindow.Widget.Robot
{
    /// <summary>
    /// The assist window's robot tab: for the buyer's questions since the seller last spoke, the
    /// answers of the V1 rules (RobotRuleExactFinder) and of the V2 rules and learned answers
    /// (AnswerFinderV2), read from the desk's chat record (the chat-record page or the OCR/copy
    /// reading, as the fetch method is set), each with links to put it into the input box, send it,
    /// and edit its rule; a question no rule answers gets links to create a rule or set a robot
    /// answer. The rule managers open from its buttons.
    /// </summary>
    public class CtlRobotQA : UserControl
    {
        private const int AnswerCount = 5;

        private readonly ChatDesk _desk;
        private readonly Window _owner;
        private readonly TextBlock _tbAlert = new TextBlock { Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
        private readonly TreeView _tvAnswers = new TreeView();
        private int _version;

        /// <summary>Opens the rule windows for this desk's seller, owned by the assist window.</summary>
        public RuleEditor RuleEditor { get; }

        public CtlRobotQA(ChatDesk desk, Window owner)
        {
            _desk = desk;
            _owner = owner;
            RuleEditor = new RuleEditor(desk.Seller, owner);
            var btnManagerV2 = new Button { Content = "规则管理", Margin = new Thickness(2) };
            btnManagerV2.Click += (s, e) => RuleEditor.ShowRobotRuleManager();
            var btnManagerV1 = new Button { Content = "句式规则", Margin = new Thickness(2) };
            btnManagerV1.Click += (s, e) => WndRobotRuleManager.MyShow(_desk.Seller, _owner);
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(btnManagerV2);
            buttons.Children.Add(btnManagerV1);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Top);
            DockPanel.SetDock(_tbAlert, Dock.Top);
            panel.Children.Add(buttons);
            panel.Children.Add(_tbAlert);
            panel.Children.Add(_tvAnswers);
            Content = panel;
            desk.WatchChatRecord(owner, dialog => DispatcherEx.xInvoke(() => ShowAnswers(dialog)));
        }

        /// <summary>The alert over the tab (e.g. the chat reading is down); null or empty hides it.</summary>
        public string Alert
        {
            get => _tbAlert.Text;
            set
            {
                _tbAlert.Text = value;
                _tbAlert.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>The buyer's statements after the last one of the seller's side.</summary>
        private static List<Statement> GetUnansweredQuestions(Dialog dialog)
        {
            var stms = dialog?.Statements ?? new List<Statement>();
            int i = stms.FindLastIndex(x => x.SpeakerRole == Statement.Role.Seller);
            var qs = dialog?.GetBuyerQuestionStatements() ?? new List<Statement>();
            return qs.Where(x => stms.IndexOf(x) > i).ToList();
        }

        private async void ShowAnswers(Dialog dialog)
        {
            int version = ++_version;
            var questions = GetUnansweredQuestions(dialog);
            _tvAnswers.Items.Clear();
            if (questions.Count == 0) return;
            string seller = _desk.Seller;
            string q = questions.Select(x => x.Message).xToString();
            try
            {
                var v1 = await RobotRuleExactFinder.FindBestRulesAsync(q, seller);
                var v2 = await AnswerFinderV2.GetAnswersOfSellerAsync(questions, seller, AnswerCount, dialog.GetContextNumiidsWithScore(), dialog.GetContextCatalogIdsWithScore());
                // A newer chat record came while this one was looked up: its answers are shown instead.
                if (version != _version) return;
                var node = new TreeViewItem { Header = q, IsExpanded = true };
                foreach (var m in v1.xSafeForEach().Where(m => m.Rule != null).Take(AnswerCount))
                {
                    foreach (var answer in m.Rule.GetAnswers().xSafeForEach())
                    {
                        node.Items.Add(CreateAnswerItem(answer, LinkCreator.Create(m.Rule, this)));
                    }
                }
                // A fully matched rule that is among the smart answers (with their edit links) is listed there; each answer once.
                foreach (var full in (v2?.FullMatchsNotInSmarts).xSafeForEach())
                {
                    node.Items.Add(CreateAnswerItem(full.Awi.Answer, null));
                }
                foreach (var smart in (v2?.Smarts).xSafeForEach())
                {
                    node.Items.Add(CreateAnswerItem(smart.AnswerWithImg.Answer, smart.Rule == null ? null : LinkCreator.Create(smart.Rule, this)));
                }
                if (node.Items.Count == 0)
                {
                    var tb = new TextBlock();
                    tb.xAppendLinksToTextBlock(LinkCreator.Create(q, this), LinkCreator.Create2(q, this));
                    node.Items.Add(tb);
                }
                _tvAnswers.Items.Add(node);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private TreeViewItem CreateAnswerItem(string answer, System.Windows.Documents.Hyperlink editLink)
        {
            var tb = new TextBlock { Text = answer + " ", TextWrapping = TextWrapping.Wrap };
            LinkCreator.AppendTextToTextBlock(tb, answer, _desk);
            if (editLink != null) tb.xAppendLinksToTextBlock(editLink);
            return new TreeViewItem { Header = tb };
        }
    }
}
