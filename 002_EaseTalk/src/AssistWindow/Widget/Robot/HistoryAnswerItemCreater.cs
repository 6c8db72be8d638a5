/*
 * Handles clicks on answer text and builds answer text blocks that mark matched sections. A click
 * on a TextBlock whose last inline is a Hyperlink takes the question string from the link's Tag
 * and puts it into the desk's editor. A single click inserts it plainly and a double click inserts
 * it wrapped. Both click kinds share the double-click flag, so the delayed single-click callback
 * can tell whether a double click followed.
 */
using EaseTalk.FenraTro.ChatDeskNs;
using ErenLib.Misc;
using ErenLib.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace EaseTalk.AssistWindow.Widget.Robot {
    class HistoryAnswerItemCreater {
        ChatDesk _desk;
        CtlRobotQA _ctlRobot;
        TreeViewItem _parent;
        /// <summary>
        /// Set by the double-click branch, then read and reset by the pending single-click
        /// callback.
        /// </summary>
        bool _isAnswerDoubleClick;

        public HistoryAnswerItemCreater(CtlRobotQA ctlRobot, TreeViewItem parent, ChatDesk desk)
        {
            _ctlRobot = ctlRobot;
            _parent = parent;
            _desk = desk;
        }

        /// <summary>
        /// A single click waits the system double-click time so that a double click can cancel it.
        /// The double click sets the flag, and the pending callback then skips the plain insert and
        /// clears the flag.
        /// </summary>
        void IndicateQuestionClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) {
                if (e.ClickCount == 1) {
                    // A double click first raises a ClickCount 1 event, so this callback is
                    // already queued when the second click arrives.
                    DelayCaller.CallAfterDelayInUIThread(() => {
                        if (!_isAnswerDoubleClick) {
                            IndicateAnswerClick(sender, false);
                        }
                        _isAnswerDoubleClick = false;
                    }, System.Windows.Forms.SystemInformation.DoubleClickTime);
                } else if (e.ClickCount == 2) {
                    _isAnswerDoubleClick = true;
                    e.Handled = true;
                    IndicateAnswerClick(sender, true);
                }
            }
        }

        /// <summary>
        /// Does nothing when the sender is not a TextBlock or the Tag question is null or empty.
        /// </summary>
        void IndicateAnswerClick(object sender, bool wrapInTalk)
        {
            TextBlock tb = sender as TextBlock;
            if (tb != null) {
                Hyperlink link = tb.Inlines.Last() as Hyperlink;
                string question = link.Tag as string;
                if (!string.IsNullOrEmpty(question)) {
                    _desk.Editor.SetText(question, wrapInTalk, null);
                }
            }
        }

        class TextSection
        {
            public string Text;
            public int StartIndex;
            /// <summary>
            /// A value above zero marks a matched section and gives the number shown after it.
            /// </summary>
            public int MatchOrder;
        }

        TextBlock CreateTextBlockWithTextSections(string answer, List<TextSection> sections)
        {
            // The block starts from the whole answer text, and the sections are then appended in
            // list order.
            TextBlock tbResult = answer.Create();
            foreach (var ts in sections) {
                // Each "<strong>" tag becomes a line break.
                string tsText = ts.Text.Replace("<strong>", "\r\n");
                if (ts.MatchOrder > 0) {
                    // For example, text "foo" with MatchOrder 2 is appended in red as "foo [2]".
                    tbResult.xAppendText($"{tsText} [{ts.MatchOrder}]", Brushes.Red);
                } else {
                    tbResult.xAppendText(tsText);
                }
            }
            return tbResult;
        }
    }
}
