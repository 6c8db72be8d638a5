using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.TreeviewHelper;
using EaseTalk.Common.Windows;
using EaseTalk.Robot.Rule.QaCiteTableV2;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Rule;

namespace EaseTalk.RobotV2.RuleEditor
{
    /// <summary>
    /// Edits a V2 rule in its V3 form: the intention, the questions, the keyword patterns and the
    /// answers, one a line. A pattern line holds its keywords separated by spaces; a keyword may be
    /// followed by its synonyms, separated by commas ("退货,退款 运费"). OK gives the rule to the
    /// callback (the tree saves it); null on cancel.
    /// </summary>
    public class WndRuleEditorV2 : EtWindow
    {
        private readonly TextBox _tboxIntention = new TextBox { Margin = new Thickness(0, 2, 0, 6) };
        private readonly TextBox _tboxQuestions = NewLinesBox();
        private readonly TextBox _tboxPatterns = NewLinesBox();
        private readonly TextBox _tboxAnswers = NewLinesBox();
        private readonly TextBlock _tblkError = new TextBlock { Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap };
        private readonly RobotRuleEntityV2 _ent;
        private RobotRuleEntityV2 _result;

        private static TextBox NewLinesBox()
        {
            return new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 90, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Margin = new Thickness(0, 2, 0, 6) };
        }

        private WndRuleEditorV2(RobotRuleEntityV2 ent, string seller)
        {
            _ent = ent;
            Seller = seller;
            Title = "编辑问答";
            Width = 520;
            SizeToContent = SizeToContent.Height;
            _tboxIntention.Text = ent.Intention ?? "";
            _tboxQuestions.Text = string.Join(Environment.NewLine, ent.GetQuestions() ?? new List<string>());
            _tboxPatterns.Text = string.Join(Environment.NewLine, (ent.GetPatternsV3() ?? new QuestionPattern[0])
                .Select(p => string.Join(" ", (p.Keywords ?? new RuleKeyword[0]).Select(k => string.IsNullOrEmpty(k.SynonymCsv) ? k.Keyword : k.Keyword + "," + k.SynonymCsv))));
            _tboxAnswers.Text = string.Join(Environment.NewLine, (ent.GetAnswersV3() ?? new List<AnswerWithImage>()).Select(a => a.Answer));

            var btnTest = new Button { Content = "测试", MinWidth = 75, Margin = new Thickness(0, 0, 6, 0) };
            btnTest.Click += (s, e) => WndRuleTestorForEditor.OpenDialog(ToRule(EntityHelper.Create<RobotRuleEntityV2>(_ent.DbAccount)), Seller, this);
            var btnOk = new Button { Content = "确定", MinWidth = 75, IsDefault = true, Margin = new Thickness(0, 0, 6, 0) };
            btnOk.Click += (s, e) => Ok();
            var btnCancel = new Button { Content = "取消", MinWidth = 75, IsCancel = true };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 6, 0, 0) };
            buttons.Children.Add(btnTest);
            buttons.Children.Add(btnOk);
            buttons.Children.Add(btnCancel);
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = "意图：" });
            panel.Children.Add(_tboxIntention);
            panel.Children.Add(new TextBlock { Text = "问题（每行一个）：" });
            panel.Children.Add(_tboxQuestions);
            panel.Children.Add(new TextBlock { Text = "关键词（每行一组，关键词用空格分隔，同义词用逗号接在关键词后）：" , TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(_tboxPatterns);
            panel.Children.Add(new TextBlock { Text = "答案（每行一个）：" });
            panel.Children.Add(_tboxAnswers);
            panel.Children.Add(_tblkError);
            panel.Children.Add(buttons);
            Content = panel;
            Loaded += (s, e) => _tboxIntention.Focus();
        }

        private static List<string> Lines(TextBox tbox)
        {
            return tbox.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }

        /// <summary>Writes the boxes into the rule; an answer keeps the image it had.</summary>
        private RobotRuleEntityV2 ToRule(RobotRuleEntityV2 rule)
        {
            rule.Intention = _tboxIntention.Text.Trim();
            rule.SetQuestions(Lines(_tboxQuestions));
            rule.SetPatternsV3(Lines(_tboxPatterns).Select(line => new QuestionPattern
            {
                Keywords = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(cell =>
                {
                    var words = cell.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    return new RuleKeyword { Keyword = words[0], SynonymCsv = words.Length > 1 ? string.Join(",", words.Skip(1)) : null };
                }).ToArray()
            }).ToArray());
            var old = _ent.GetAnswersV3() ?? new List<AnswerWithImage>();
            rule.SetAnswersV3(Lines(_tboxAnswers).ConvertAll(a => old.FirstOrDefault(x => x.Answer == a)?.Clone() ?? new AnswerWithImage { Answer = a }));
            return rule;
        }

        private void Ok()
        {
            if (_tboxIntention.Text.Trim().Length == 0)
            {
                _tblkError.Text = "意图不可为空。";
                return;
            }
            if (Lines(_tboxAnswers).Count == 0)
            {
                _tblkError.Text = "请输入答案。";
                return;
            }
            _result = ToRule(_ent);
            CiteTableManagerV2.AddOrUpdateRule(_result);
            Close();
        }

        private static void Open(RobotRuleEntityV2 ent, string seller, Window owner, Action<EaseTalkTreeNode> callback)
        {
            var wnd = new WndRuleEditorV2(ent, seller);
            wnd.SetSellerAndModalPositionInit(seller, owner, () => callback(wnd._result));
        }

        /// <summary>Edits the rule; the callback gets it changed, or null on cancel.</summary>
        public static void Edit(RobotRuleEntityV2 ent, string seller, string dbAccount, Window owner, Action<EaseTalkTreeNode> callback)
        {
            Open(ent, seller, owner, callback);
        }

        /// <summary>Makes a rule under the catalog; the callback gets it, or null on cancel.</summary>
        public static void CreateNew(string parentId, string dbAccount, string seller, Window owner, Action<EaseTalkTreeNode> callback)
        {
            var ent = EntityHelper.Create<RobotRuleEntityV2>(dbAccount);
            ent.ParentId = parentId;
            Open(ent, seller, owner, callback);
        }

        /// <summary>Edits the rule and saves it on OK.</summary>
        public static void Show(RobotRuleEntityV2 ent, string seller, Window owner)
        {
            Open(ent, seller, owner, rule =>
            {
                if (rule != null) RobotRuleEntityV2Ex.TryUpdateToDbJson((RobotRuleEntityV2)rule);
            });
        }

        /// <summary>
        /// Makes a rule answering the buyer's question; on OK it is added at the end of the
        /// account's rule tree. onClosed runs when the window closes either way.
        /// </summary>
        public static void MyShow(string question, string seller, Window owner, Action onClosed)
        {
            var dbAccount = AccountHelper.GetDbAccount(seller);
            var ent = EntityHelper.Create<RobotRuleEntityV2>(dbAccount);
            ent.SetQuestions(new List<string> { question });
            Open(ent, seller, owner, rule =>
            {
                if (rule != null)
                {
                    var tdba = new TreeDbAccessor(typeof(RobotRuleCatalogEntityV2), typeof(RobotRuleEntityV2), dbAccount);
                    tdba.HandleNodeAppendAddRm(rule, tdba.Root.EntityId);
                }
                onClosed?.Invoke();
            });
        }

        /// <summary>Edits the rule and saves it on OK; onClosed runs when the window closes either way.</summary>
        public static void MyShow(RobotRuleEntityV2 ent, string seller, Window owner, Action onClosed)
        {
            Open(ent, seller, owner, rule =>
            {
                if (rule != null) RobotRuleEntityV2Ex.TryUpdateToDbJson((RobotRuleEntityV2)rule);
                onClosed?.Invoke();
            });
        }
    }
}
