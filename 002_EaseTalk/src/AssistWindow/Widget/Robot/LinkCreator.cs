/*
 * Builds WPF hyperlinks for the robot question-and-answer widget and the chat desk, each carrying
 * a small state object in its Tag that a shared static Click handler reads back. The edit links
 * hand an existing v1 or v2 rule to the widget's RuleEditor and, once the editor closes, reload
 * that rule by id into the same tag. The new-rule and set-answer links pass only the question text
 * to the RuleEditor. AppendTextToTextBlock adds two links to a TextBlock for one piece of text:
 * one puts the text into the chat input and one sends it.
 */
using EaseTalk.Robot;
using ErenLib.Wpf.Extensions;
using System.Data;
using System.Net.NetworkInformation;
using System.Security.Policy;
using System.Windows;
using System.Windows.Documents;
using EaseTalk.Robot.Rule;
using ErenLib.Wpf;
using EaseTalk.AssistWindow.Widget;
using EaseTalkClientServerShare.Entity;
using EaseTalk.RobotV2;
using Newtonsoft.Json;
using EaseTalk.Common.Account;
using EaseTalk.FenraTro.ChatDeskNs;
using System.Windows.Controls;
using EaseTalk.Common;

namespace EaseTalk.AssistWindow.Widget.Robot
{
    // The rename to EaseTalk made Lang resolve to the namespace EaseTalk.Lang.
    using Lang = global::Lang;

    static class LinkCreator
    {   
        #region WriteNew
        /// <summary>
        /// 创建编辑链接
        /// </summary>
        /// <returns></returns>
        public static Hyperlink Create(RobotRuleEntity rule, CtlRobotQA widget)
        {
            // The label comes from the localized word table. Everything the click needs goes into
            // Tag, because one static handler serves every edit link and has no other way to know
            // which rule was clicked.
            var ret = HyperLinkEx.Create(Lang.Words(117760));
            ret.Tag = new RuleEditorTag(widget, null, rule);
            ret.Click += Edit_Click;
            return ret;
        }
        public static Hyperlink Create(RobotRuleEntityV2 rule, CtlRobotQA widget)
        {
            var ret = HyperLinkEx.Create(Lang.Words(117760));
            ret.Tag = new RuleEditorTagV2(widget, null, rule);
            ret.Click += EditV2_Click;
            return ret;
        }

        /// <summary>
        /// Each click opens the editor on whatever tag.Rule holds at that moment. When the editor
        /// closes, the callback fetches the rule again by EntityId and DbAccount and stores it back
        /// in the tag, so the next click edits the saved data. The ids are read from the captured
        /// local, which still points to the instance that was edited.
        /// </summary>
        private static void EditV2_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            var tag = link.Tag as RuleEditorTagV2;
            var rule = tag.Rule;
            tag.RuleEditor.EditRuleElement(rule, () =>
            {
                tag.Rule = RobotRuleEntityV2Ex.GetRobotRuleById(rule.EntityId, rule.DbAccount);
            });
        }
        /// <summary>
        /// This is the v1 twin of EditV2_Click. It reloads through RobotRuleEntityEx instead of the
        /// V2 helper.
        /// </summary>
        private static void Edit_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            var tag = link.Tag as RuleEditorTag;
            var rule = tag.Rule;
            tag.RuleEditor.EditRuleElement(rule,() =>
            {
                tag.Rule = RobotRuleEntityEx.GetRobotRuleById(rule.EntityId, rule.DbAccount);
            });
        }

        /// <summary>
        /// Rule is the only field that is not readonly, so the close callback can swap in the
        /// reloaded rule. RuleEditor is copied from the widget when the tag is built, so a null
        /// widget leaves it null.
        /// </summary>
        class RuleEditorTag
        {
            public readonly RuleEditor RuleEditor;
            public readonly CtlRobotQA Widget;
            public readonly string Question;
            public RobotRuleEntity Rule;

            public RuleEditorTag(CtlRobotQA widget, string q, RobotRuleEntity rule = null)
            {
                RuleEditor = widget?.RuleEditor;
                Widget = widget;
                Question = q;
                Rule = rule;
            }
        }

        class RuleEditorTagV2
        {
            public readonly RuleEditor RuleEditor;
            public readonly CtlRobotQA Widget;
            public readonly string Question;
            public RobotRuleEntityV2 Rule;

            public RuleEditorTagV2(CtlRobotQA widget, string q, RobotRuleEntityV2 rule = null)
            {
                RuleEditor = widget?.RuleEditor;
                Widget = widget;
                Question = q;
                Rule = rule;
            }
        }

        /// <summary>
        /// 创建新建链接
        /// </summary>
        /// <returns></returns>
        public static Hyperlink Create(string q, CtlRobotQA widget)
        {
            var ret = HyperLinkEx.Create(Lang.Words(116440));
            // No rule is attached here, so the handler reads only Question.
            ret.Tag = new RuleEditorTag(widget, q, null);
            ret.Click += CreateNewLink_Click;
            return ret;
        }

        private static void CreateNewLink_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            var tag = link.Tag as RuleEditorTag;
            // The callback is empty. RuleEditor.CreateNewRule still refreshes the v2 rule manager
            // on its own after the window closes.
            tag.RuleEditor.CreateNewRule(tag.Question, () => { });
        }


        /// <summary>
        /// 创建设置应答文本链接
        /// </summary>
        /// <param name="q"></param>
        /// <param name="widget"></param>
        /// <returns></returns>
        public static Hyperlink Create2(string q, CtlRobotQA widget)
        {
            var ret = HyperLinkEx.Create(Lang.Words(220914));
            ret.Tag = new RuleEditorTag(widget, q, null);
            ret.Click += SetRobotAnswer_Click;
            return ret;
        }

        private static void SetRobotAnswer_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            var tag = link.Tag as RuleEditorTag;
            // CreateNewRobotAnswer hands this callback straight to the selector window and does no
            // manager refresh of its own.
            tag.RuleEditor.CreateNewRobotAnswer(tag.Question, () => { });
        }

        public static void AppendTextToTextBlock(TextBlock txtBlock, string text, ChatDesk panel)
        {
            // The set-to-input link is built first and is passed first to xAppendLinksToTextBlock.
            // Both links carry their own tag holding the same text and desk.
            var setToInputLink = Hyperlink_SetToInput(text, panel);
            var sendLink = Hyperlink_Send(text, panel);
            txtBlock.xAppendLinksToTextBlock(setToInputLink, sendLink);
        }

        private static Hyperlink Hyperlink_Send(string text, ChatDesk desk)
        {
            var ret = HyperLinkEx.Create(Lang.Words(220928));
            ret.Tag = new SendOrSetTextTag(text, desk);
            ret.Click += HyperlinkSendText_Click;
            return ret;
        }

        private static void HyperlinkSendText_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            var tag = link.Tag as SendOrSetTextTag;
            // The text was captured when the link was built, so a click sends that exact string.
            // It does not read the current contents of the input box.
            tag.Desk.Editor.SendText(tag.Text, true, true, null);
        }

        private static Hyperlink Hyperlink_SetToInput(string text, ChatDesk desk)
        {
            var ret = HyperLinkEx.Create(Lang.Words(199332));
            ret.Tag = new SendOrSetTextTag(text, desk);
            ret.Click += HyperlinkSetText_Click;
            return ret;
        }

        private static void HyperlinkSetText_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            var tag = link.Tag as SendOrSetTextTag;
            // Unlike the send link, this only places the text in the desk editor's input through
            // PendingModifyWrittenTextAsNew, so the agent can change it before sending.
            tag.Desk.Editor.PendingModifyWrittenTextAsNew(tag.Text, null);
        }

        /// <summary>
        /// Both the send link and the set-to-input link use this tag. Each link gets its own
        /// instance.
        /// </summary>
        class SendOrSetTextTag
        {
            public string Text;
            public ChatDesk Desk;
            public SendOrSetTextTag(string text, ChatDesk desk)
            {
                Text = text;
                Desk = desk;
            }
        }
        #endregion
    }
}
