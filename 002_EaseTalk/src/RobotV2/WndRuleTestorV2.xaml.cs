/*
 * A test window for the robot's Q&A rules: the trimmed question is sent to CiteTableManagerV2
 * under the seller's public database account, and the answers are shown as a tree. Answers scoring
 * exactly 1 are listed first; each rule is re-tested against the question to show its verdict and
 * pattern-matching steps. When the "show partial" checkbox is checked, partial rule matches and
 * answers without a rule are added as two more groups. The test button and the checkbox both rerun
 * the same test.
 */
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Wpf;
using ErenLib.Wpf.Extensions;
using EaseTalk.Common.Account;
using EaseTalk.Common.Windows;
using EaseTalk.Robot.Rule.QaCiteTableV2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EaseTalk.RobotV2
{
    /// <summary>
    /// 机器人测试测问答的函数。
    /// </summary>
    public partial class WndRuleTestorV2 : EtWindow
    {
        // 数据库账号。
        private string _dbAccount;

        public WndRuleTestorV2(string seller)
        {
            InitializeComponent();

            // The account is resolved once here and reused by every test run.
            _dbAccount = seller.ToPubDbAccountThatReferTo();
        }

        internal static void MyShowDialog(string seller, WndRobotRuleManagerV2 wndRobotRuleManagerV2)
        {
            // A factory lambda is passed, so the window is only built when the helper calls it.
            ShowSameNickOneInstance(seller, () => new WndRuleTestorV2(seller), wndRobotRuleManagerV2, false);
        }

        private void btnTest(object sender, RoutedEventArgs e)
        {
            Test();
        }

        // 测试。
        private void Test(bool isFromEnter = false)
        {
            string question = tboxQuestion.Text.Trim();
            // A blank question from the button gives a warning and refocuses the box. From the
            // checkbox it returns silently and leaves the previous tree in place.
            if (string.IsNullOrEmpty(question))
            {
                if (!isFromEnter)
                {
                    WarnEmptyTestQuestion();

                    tboxQuestion.Focus();
                }
                return;
            }

            var answers = CiteTableManagerV2.GetTestModeAnswersV2(question, _dbAccount, null, null);

            ShowAnswers(answers, tvResult, question);
        }

        private void ShowAnswers(List<SmartAnswerMatchInfo> answers, TreeView panel, string question)
        {
            // The tree is cleared first so repeated tests do not pile up results.
            panel.Items.Clear();
            if (answers.xIsNullOrEmpty())
            {
                panel.xAppend("没有答案。");
                return;
            }
            // Only an exact score of 1 counts as a perfect match.
            var perfectMatchAnswerList = answers.Where(x => x.QuestionMatchScore == 1).ToList();
            if (perfectMatchAnswerList.Count > 0)
            {
                var perfectMatchAnswersItem = panel.xAppend($"完美匹配（共{perfectMatchAnswerList.Count}条）");
                for (int i = 0; i < perfectMatchAnswerList.Count; i++)
                {
                    AddMatchedAnswerToPanel(perfectMatchAnswerList[i], perfectMatchAnswersItem, question, i + 1);
                }
            }
            else if (cboxShowPart.IsChecked == false)
            {
                // "No answer" appears only when there is no perfect match and the checkbox is
                // unchecked. A null (indeterminate) state matches neither this test nor the one
                // below.
                panel.xAppend("没有答案。");
            }
            if (cboxShowPart.IsChecked == true)
            {
                // For example, an answer with a rule and a score of 0.857 goes here and is shown
                // as 85%.
                var ruleMatchedList = answers.Where(x => x.QuestionMatchScore < 1 && x.Rule != null).ToList();
                if (ruleMatchedList.Count > 0)
                {
                    var partialMatchedItem = panel.xAppend($"部分匹配（共{ruleMatchedList.Count}条）");
                    for (int i = 0; i < ruleMatchedList.Count; i++)
                    {
                        AddPartialMatchedAnswerToPanel(ruleMatchedList[i], partialMatchedItem, i + 1);
                    }
                }
                // Entries without a rule are grouped here whatever their score.
                var othersList = answers.Where(x => x.Rule == null).ToList();
                if (othersList.Count > 0)
                {
                    var othersItem = panel.xAppend($"其他问题（共{othersList.Count}条）");
                    for (int i = 0; i < othersList.Count; i++)
                    {
                        AddOtherMatchesToPanel(othersList[i], othersItem, i + 1);
                    }
                }
            }
        }
        private void AddPartialMatchedAnswerToPanel(SmartAnswerMatchInfo candidateAnswer, TreeViewItem item, int num)
        {
            // The int cast truncates the percentage, so 85.7 becomes 85.
            var stackPanel = item.xAppend($"{num}. 相似度：{(int)(candidateAnswer.QuestionMatchScore * 100)}%，答案：{candidateAnswer.AnswerWithImg.Answer} ");

            // 意图为必须显示的内容。
            stackPanel.xAppendLightGrayTextItem($"知识点：{candidateAnswer.Rule.Intention}");
        }

        private void AddOtherMatchesToPanel(SmartAnswerMatchInfo answer, TreeViewItem item, int num)
        {
            var answerItem = item.xAppend($"{num}. 相似度：{(int)(answer.QuestionMatchScore * 100)}%，答案：{answer.AnswerWithImg.Answer} ");
            // Shows the stored question text of the QA entry behind this answer.
            answerItem.xAppend($"关键词命中：{(answer.Qa.LocalQa.GetQuestionString())}");
        }
        // 增加一个答案行。
        private void AddMatchedAnswerToPanel(SmartAnswerMatchInfo a, TreeViewItem b, string c, int d)
        {
            var e = 
            b.xAppend($"答案{d}：{a.AnswerWithImg?.Answer ?? "没有答案"}");
            // The node is expanded so the rule details are visible without a click.
            e.IsExpanded = true;

            // The rule is run against the question again to get a verdict and step descriptions.
            var test = a.Rule.TestQuestion(c);

            e.xAppend("规则：" + a.Rule.Intention);
            e.xAppend("匹配结论：" + (test.IsMatchRuleQuestion ? "成功" : "失败"));

            if (!test.PatternMatchDescs.xIsNullOrEmpty())
            {
                // The variable is reassigned so that each description nests under the "process"
                // node rather than the answer node.
                e = e.xAppend("意图匹配过程");
                e.IsExpanded = true;
                foreach (var item in test.PatternMatchDescs)
                {
                    e.xAppend(item);
                }
            }
        }   
        private void cboxShowPart_Click(object sender, RoutedEventArgs e)
        {
            // Passing true keeps toggling the checkbox with an empty question from showing a
            // warning.
            Test(true);
        }
    }
}
