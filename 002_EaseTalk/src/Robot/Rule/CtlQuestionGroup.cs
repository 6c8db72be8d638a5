/*
 * Manages a group of question editors. It creates one IntelliSense helper for each rich text box
 * the first time that box enters edit mode, and caches it by box. When editing ends, and again
 * during validation, the cached helper gets a ShowOrHideStandardQuestionInteliSense call.
 * Validation passes the text through xToBanJiao and then builds a PatternSymbolGraph for
 * DbAccount.
 */
using System;
using System.Collections.Generic;
using ErenLib.Extensions;
using ErenLib.Wpf.Controls;
using EaseTalk.Robot;
using EaseTalk.Robot.Rule;
using EaseTalk.Robot.InteliSense;
using System.Windows;
using EaseTalk.Robot.Rule.Parser;

namespace EaseTalk.Robot.Rule
{
    public class CtlQuestionGroup:CtlAddRemoveableGroup
    {
        public string DbAccount;
        /// <summary>
        /// Holds one helper per editor box. Nothing in this class removes entries.
        /// </summary>
        Dictionary<CtlRichTextBox, RtbIntelisenserOfQuestion> _dict = new Dictionary<CtlRichTextBox, RtbIntelisenserOfQuestion>();

        public CtlQuestionGroup()
            : base()
        {
            // These events are raised by child editors, so each handler reads the item from
            // e.OriginalSource rather than sender.
            this.EvIntoEditMode += _editor_into_editmode;
            this.EvExitEditMode += _editor_exit_editmode;
            this.EvValidate += new CtlAddRemoveable.RoutedValidateEventHandler(_editor_validate);
            this.EditorBackground = RtbIntelisenserOfQuestion.EditorBackground;
            this.Title = "问题";
        }

        void _editor_exit_editmode(object sender, RoutedEventArgs e)
        {
            var acv = e.OriginalSource as CtlAddRemoveable;
            if (acv != null)
            {
                _clsIntelisense(acv.rtb);
            }
        }
        private void _clsIntelisense(CtlRichTextBox rtb)
        {
            // Boxes that never entered edit mode have no helper, so nothing happens for them.
            if (_dict.ContainsKey(rtb))
            {
                _dict[rtb].ShowOrHideStandardQuestionInteliSense();
            }
        }
        void _editor_validate(object sender, CtlAddRemoveable.RoutedValidateEventArgs e)
        {
            var acv = e.OriginalSource as CtlAddRemoveable;
            if (acv != null)
            {
                _clsIntelisense(acv.rtb);
                var text = acv.rtb.Text.xToBanJiao();
                try
                {
                    // Failures are reported through e.SyntaxErrorExp and are not rethrown.
                    PatternSymbolGraph.MultiTreadInit(text, DbAccount, false);
                }
                catch (CtlRichTextBox.SyntaxErrorException exp)
                {
                    e.SyntaxErrorExp = exp;
                }
                catch (Exception exp)
                {
                    // Any other exception is wrapped as a syntax error covering the whole text;
                    // for a 10-character text the range starts at 0 with length 10.
                    e.SyntaxErrorExp = new CtlRichTextBox.SyntaxErrorException(text, exp.Message,0,text.Length);
                }
            }
        }
        void _editor_into_editmode(object sender, RoutedEventArgs e)
        {
            var acv = e.OriginalSource as CtlAddRemoveable;
            if (acv != null)
            {
                _initIntelisense(acv.rtb);
            }
        }
        private void _initIntelisense(CtlRichTextBox rtb)
        {
            if (rtb != null)
            {
                if (!_dict.ContainsKey(rtb))
                {
                    // The helper gets DbAccount's value at creation, so reassigning DbAccount
                    // later does not reach existing helpers.
                    _dict[rtb] = new RtbIntelisenserOfQuestion(rtb, this.DbAccount);
                }
            }
        }
    }
}
