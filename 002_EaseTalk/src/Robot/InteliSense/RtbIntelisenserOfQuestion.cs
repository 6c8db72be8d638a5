/*
 * Watches caret moves a user makes in a rich text box, works out what changed since the last
 * check, and drives a popup of synonym suggestions for the word at the caret. On each move,
 * Process asks SelectionChangedAnalyser to compare the current text with the snapshot it kept last
 * time. Typing, deleting, replacing or moving the caret extracts a WordForInteliSense around the
 * caret, while a non-empty selection hides the popup. The word is either the text after an
 * unclosed '{' (Synonym) or a run bounded by punctuation or spaces (ReverseSynonym).
 * InteliSenseManager keeps the current word in _preWord, paints it yellow, and on a choice
 * replaces that range, then re-syncs the analyser so its own edit is not taken as user input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ErenLib.Wpf;
using System.Windows.Controls;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using ErenLib.Wpf.Extensions;
using System.Windows.Media;
using System.Windows.Documents;
using ErenLib.BaseClass;
using System.Windows.Threading;
using ErenLib.Wpf.InteliSense;
using EaseTalk.Robot.Synonym;
using EaseTalk.Common;
using EaseTalkClientServerShare.Entity;


namespace EaseTalk.Robot.InteliSense
{
    class RtbIntelisenserOfQuestion : Disposable
    {

        /// <summary>
        /// The word around the caret, split at the caret: LeftPart is the text before it and
        /// RightPart the text after it. StartIndex is where the word begins in the text before the
        /// caret.
        /// </summary>
        public class WordForInteliSense
        {
            public int StartIndex = 0;
            /// <summary>
            /// Finds the occurrence of HighlightWord inside FullWord that touches the caret split,
            /// then shifts it by StartIndex. Example: LeftPart "abab", RightPart "", HighlightWord
            /// "ab". The match at 0 ends at 2, short of 4, so the search goes on. The match at 2
            /// ends at 4, so it is kept and the result is StartIndex+2. Returns -1 when the word is
            /// empty or no occurrence touches the split.
            /// </summary>
            public int HighLightStartIndex
            {
                get
                {
                    if (string.IsNullOrEmpty(HighlightWord))
                    {
                        return -1;
                    }
                    else
                    {
                        int i = 0;
                        string w = FullWord;
                        while (true)
                        {
                            i = w.IndexOf(HighlightWord, i);
                            // A match is accepted only if it starts at or before the caret split
                            // and ends at or after it.
                            if (i < 0 || (i <= LeftPart.Length && i + HighlightWord.Length >= LeftPart.Length)) { break; }
                            // The search resumes after the whole rejected match, so overlapping
                            // occurrences are never tried.
                            i = i + HighlightWord.Length;
                        }

                        if (i >= 0)
                        {
                            i = StartIndex + i;
                        }
                        return i;
                    }
                }
            }
            public string LeftPart ;
            public string RightPart ;
            public string FullWord { get { return LeftPart + RightPart; } }
            private string _highlightWord ;
            public string HighlightWord
            {
                get { return _highlightWord; }
                set
                {
                    // LeftPart and RightPart must be set before this setter runs, because the
                    // check reads FullWord.
                    Util.Assert(value == null || FullWord.Contains(value));
                    _highlightWord = value;
                }
            }

            public InteliTypeEnum Type = InteliTypeEnum.Unknown;
        }
        /// <summary>
        /// The value Update picks after comparing the new caret and text with its previous
        /// snapshot.
        /// </summary>
        enum SelectionChangedReasonEnum
        {
            Unknown,
            AddText,
            RemoveText,
            ReplaceText,
            MoveCaret,
            SelectText,
            Nop
        }
        public enum InteliTypeEnum
        {
            Unknown,
            Synonym,
            ReverseSynonym
        }
/// <summary>
/// Static and shared by every instance; also used to reset a highlighted run's background in
/// ClearBackgroundHighlight.
/// </summary>
public static SolidColorBrush EditorBackground = Brushes.AliceBlue;
        private ErenLib.Wpf.Controls.CtlRichTextBox _rtb;
        private SelectionChangedAnalyser _selChangedAnalyser;
        private InteliSenseManager _inteliSenseMgr;
        public string DbAccount { get; private set; }
        public RtbIntelisenserOfQuestion(ErenLib.Wpf.Controls.CtlRichTextBox rtb ,string dbAccount)
        {
            this.DbAccount = dbAccount;
            SynonymDbAccessor s = new SynonymDbAccessor(dbAccount); 

            _rtb = rtb;
            // Return is turned off, so the question text stays on one line.
            _rtb.AcceptsReturn = false;
            _rtb.AutoWordSelection = false;

            // Must follow the assignment of _rtb, because the manager's constructor reads _rtb
            // from this object.
            _inteliSenseMgr = new InteliSenseManager(this);


            _selChangedAnalyser = new SelectionChangedAnalyser(_rtb);
            // Only caret moves raised through EvCaretMoveByHuman drive the popup.
            _rtb.EvCaretMoveByHuman += _rtb_EvCaretMove;

            _rtb.Background = EditorBackground;
        }

        #region 定制提示
        public void ShowOrHideStandardQuestionInteliSense()
        {
            _inteliSenseMgr.ShowOrHideStandardQuestionInteliSense();
        }

        #endregion

        /// <summary>
        /// Runs Process through SkipIfExcuting.Excute and Dispatcher.CurrentDispatcher.Invoke.
        /// </summary>
        void _rtb_EvCaretMove(object sender, RoutedEventArgs e)
        {
            ErenLib.Misc.SkipIfExcuting.Excute(
                () =>
                {
                    Dispatcher.CurrentDispatcher.Invoke(
                        new Action(() =>
                        {
                            Process();
                        }));
                }
                );
        }
        /// <summary>
        /// Refreshes the analyser's snapshot first, so Reason describes this caret move. Nop and
        /// Unknown leave the popup as it is.
        /// </summary>
        void Process()
        {
            _selChangedAnalyser.Update();
            SelectionChangedReasonEnum reason = _selChangedAnalyser.Reason;
            switch (reason)
            {
                case SelectionChangedReasonEnum.AddText:
                    case SelectionChangedReasonEnum.RemoveText:
                        case SelectionChangedReasonEnum.ReplaceText:
                            case SelectionChangedReasonEnum.MoveCaret:
                                InteliSenseOfQuestion();
                                break;
                case SelectionChangedReasonEnum.SelectText:
                    // A non-empty selection only hides the popup (see
                    // ShowOrHideStandardQuestionInteliSense).
                    _inteliSenseMgr.ShowOrHideStandardQuestionInteliSense();
                    break;
                default:
                    break;
            }
        }
        void InteliSenseOfQuestion()
        {
            WordForInteliSense word = GetWordForInteliSenseOfQuestion();
            _inteliSenseMgr.UpdateInteliSenseOfQuestion(word);
        }
        private WordForInteliSense GetWordForInteliSenseOfQuestion()
        {
            // Only the text left of the caret decides which kind of word is extracted.
            string text = _rtb.GetTextBeforeCaret();


            int startIndex = text.LastIndexOf('{');
            int endIndex = text.LastIndexOf('}');
            // Example: "a{b}c{de" gives '{' at 5 and '}' at 3, so the caret sits inside an open
            // brace and a Synonym word is built. With no braces both values are -1, which is not
            // greater, so a question word is built.
            if (startIndex > endIndex)//开始括号在结束括号后面出现
            {
                return GetSynonymInteliSenseWord(text,startIndex);
            }
            else
            {
                return GetQuestionInteliSenseWord(text);
            }
        }

        private WordForInteliSense GetQuestionInteliSenseWord(string leftText)
        {
            // GetBeginIndex returns the last delimiter or -1, and the increment moves to the first
            // character of the word, which is 0 when there is no delimiter.
            int beginIndex = GetBeginIndex(leftText);
            beginIndex++;

            string leftPart = leftText.Substring(beginIndex);
            string rightPart = GetRightPart();
            WordForInteliSense wfi = null;
            // Returns null when there is no word on either side of the caret, which makes the
            // manager clear its state.
            if (leftPart + rightPart != "")
            {
                wfi = new WordForInteliSense();
                wfi.StartIndex = beginIndex;
                wfi.Type = InteliTypeEnum.ReverseSynonym;
                wfi.LeftPart = leftPart;
                wfi.RightPart = rightPart;
            }
            return wfi;
        }

        /// <summary>
        /// Example: text after the caret "ld x" ends at the space at 2, giving "ld". With the left
        /// part "wor" taken after a comma, the full word is "world".
        /// </summary>
        private string GetRightPart()
        {
            string textAfterCaret = _rtb.GetTextAfterCaret();
            int rightBrace = GetEndIndex(textAfterCaret);
            return rightBrace >= 0 ? textAfterCaret.Substring(0, rightBrace) : textAfterCaret;//这用来计算输入同义词查询的时候的异义词,输入{ア@易}后查询同义词会从这里取得后面的字符
        }

        /// <summary>
        /// rightBrace右括弧
        /// </summary>
        /// <param name="textAfter"></param>
        /// <returns></returns>
        private int GetEndIndex(string textAfter)
        {
            int rightBrace = -1;
            for (int i = 0; i < textAfter.Length; i++)
            {
                char c = textAfter[i];
                if ((Char.IsPunctuation(c) || c == ' '))
                {
                    rightBrace = i;
                    break;
                }
            }
            return rightBrace;
        }

        /// <summary>
        /// Scans backward from the caret for the last punctuation mark or space. '*' is treated as
        /// part of the word, so a word may contain it on the left side.
        /// </summary>
        private int GetBeginIndex(string text)
        {
            int leftBrace = -1;

            for (int i = text.Length - 1; i >= 0; i--)
            {
                if ((Char.IsPunctuation(text[i]) && text[i] != '*') || text[i] == ' ')
                {
                    leftBrace = i;
                    break;
                }

            }
            return leftBrace;
        }

        /// <summary>
        /// Builds the word after the open '{'. StartIndex is one past the brace, and RightPart runs
        /// up to the first '}', else the first space, else the end of the text.
        /// </summary>
        private WordForInteliSense GetSynonymInteliSenseWord(string leftPart,int startIndex )
        {
            int index = leftPart.LastIndexOf('@');
            // An '@' after the open brace means no popup is wanted, so null is returned.
            if (index > startIndex)
            {
                return null;
            }
            string right = _rtb.GetTextAfterCaret();
            index = right.IndexOf('}');
            if (index < 0)
            {
                index = right.IndexOf(' ');
                if (index < 0)
                {
                    index = right.Length;
                }
            }

            WordForInteliSense word = new WordForInteliSense();
            word.Type = InteliTypeEnum.Synonym;
            word.StartIndex = startIndex+1;
            word.LeftPart = leftPart.Substring(word.StartIndex);
            // Example: before the caret "x{ab", after it "cd} y". '}' is at 2, so LeftPart is "ab"
            // and RightPart is "cd". An index of 0 gives an empty RightPart.
            word.RightPart = index > 0 ? right.Substring(0, index) : "";
            return word;
        }


        protected override void CleanUp_Managed_Resources()
        {
            // Detaches from the box so later caret moves no longer call into this object.
            _rtb.EvCaretMoveByHuman -= _rtb_EvCaretMove;
        }

        /// <summary>
        /// 智能选择分析 
        /// </summary>
        private class SelectionChangedAnalyser
        {
            /// <summary>
            /// Keeps the text before and after the caret as they were at the previous Update.
            /// Comparing them with the current text classifies each change.
            /// </summary>
            private System.Windows.Controls.RichTextBox _rtb;

            public string LeftText { get; set; }
            public string RightText { get; set; }

            public string SelectedText { get; private set; }
            public string AddedText { get; set; }
            public string RemovedText { get; private set; }

            public SelectionChangedReasonEnum Reason { get; private set; }

            public SelectionChangedAnalyser(System.Windows.Controls.RichTextBox rtb)
            {
                LeftText = "";
                RightText = "";
                this.SelectedText = "";

                AddedText = "";
                RemovedText = "";

                _rtb = rtb;
            }

            /// <summary>
            /// Checks in this order: a non-empty selection wins. Otherwise identical text means Nop
            /// when the split is unchanged and MoveCaret when it moved. Otherwise the change is
            /// isolated by trimming the common prefix and suffix.
            /// </summary>
            public void Update()
            {
                var reason = SelectionChangedReasonEnum.Unknown;

                string leftText = _rtb.GetTextBeforeCaret();
                var rightText = _rtb.GetTextAfterCaret();

                string currentText = leftText + rightText;
                string preText = (LeftText + RightText);

                AddedText = "";
                RemovedText = "";

                this.SelectedText = _rtb.Selection.Text;
                if (this.SelectedText.Length > 0)
                {
                    reason = SelectionChangedReasonEnum.SelectText;
                }
                else if (preText == currentText)
                {
                    reason = LeftText == leftText ? SelectionChangedReasonEnum.Nop : SelectionChangedReasonEnum.MoveCaret;
                }
                else//leftText or rightText changed!!
                {

                    // Example: "abcd" to "abXYd". The common prefix is 2 and the common suffix is
                    // 1 ("d"), so pre is "c" and current is "XY", giving ReplaceText with
                    // RemovedText "c" and AddedText "XY".
                    int commonIndex = FindCommonIndexStartAt0(preText, currentText);
                    // The suffix is bounded by the prefix so they never overlap. For "aa" to "aaa"
                    // the prefix is 2 and the suffix is 0, so pre is "" and current is "a", giving
                    // AddText.
                    int commonEndCount = FindCommonEndCount(preText, currentText, commonIndex);

                    string pre = preText.Length == commonIndex + commonEndCount ? "" :
                        preText.Substring(commonIndex, preText.Length - commonIndex - commonEndCount);
                    string current = currentText.Length == commonIndex + commonEndCount ? "" :
                        currentText.Substring(commonIndex, currentText.Length - commonIndex - commonEndCount);

                    if (!string.IsNullOrEmpty(current))
                    {
                        // May rewrite the box content, and then updates current, leftText and
                        // rightText. That way the stored snapshot matches what the box now holds.
                        ConvertToBanJiao(ref current, ref leftText, ref rightText);
                        // Runs after any addition, not only when '{' itself was typed.
                        AddCaretBeforeAnd(leftText, ref rightText);

                        reason = string.IsNullOrEmpty(pre) ? SelectionChangedReasonEnum.AddText : SelectionChangedReasonEnum.ReplaceText;
                    }
                    else
                    {
                        // The texts differ but nothing was added, so something must have been
                        // removed.
                        Util.Assert(!string.IsNullOrEmpty(pre));
                        reason = SelectionChangedReasonEnum.RemoveText;
                    }

                    RemovedText = pre;
                    AddedText = current;

                }

                // The snapshot is saved for every reason, including SelectText and Nop.
                LeftText = leftText;
                RightText = rightText;

                Reason = reason;
            }

            /// <summary>
            /// When the text before the caret ends with '{' (checked by xEndsWithConsiderEscape
            /// with '\\'), inserts '}' at the caret. rightText is updated too, so the next Update
            /// does not see the brace as new text.
            /// </summary>
            private void AddCaretBeforeAnd(string leftText, ref string rightText)
            {
                if (leftText.xEndsWithConsiderEscape("{", '\\'))
                {
                    _rtb.CaretPosition.InsertTextInRun("}");
                    rightText = "}" + rightText;
                }
            }

            /// <summary>
            /// Converts the added text with xToBanJiao. Only when that changes it does it rewrite
            /// the box, put the caret back at leftText.Length characters from the start, and
            /// re-read both sides.
            /// </summary>
            private void ConvertToBanJiao(ref string current, ref string leftText, ref string rightText)
            {
                string banJiao = current.xToBanJiao();
                if (banJiao != current)
                {
                    current = banJiao;
                    _rtb.ReplaceTextToBanJiao();

                    _rtb.CaretPosition = _rtb.Document.ContentStart.GetPositionAtCharOffset(leftText.Length, LogicalDirection.Backward);
                    leftText = _rtb.GetTextBeforeCaret();
                    rightText = _rtb.GetTextAfterCaret();
                }
            }

            /// <summary>
            /// Counts equal characters from the end of both strings, stopping at commonIndex in
            /// either string.
            /// </summary>
            private int FindCommonEndCount(string preText, string currentText, int commonIndex)
            {
                int commonEndCount = 0;
                int index1 = preText.Length - 1;
                int index2 = currentText.Length - 1;
                while (index1 >= commonIndex && index2 >= commonIndex && preText[index1] == currentText[index2])
                {
                    commonEndCount++;
                    index2--;
                    index1--;
                }
                return commonEndCount;
            }

            /// <summary>
            /// Counts equal leading characters, up to the length of the shorter string.
            /// </summary>
            private int FindCommonIndexStartAt0(string preText, string currentText)
            {
                int commonIndex = 0;

                int minLen = (Math.Min(preText.Length, currentText.Length));
                for (int i = 0; i < minLen; i++)
                {
                    if (preText[i] != currentText[i])
                    {
                        break;
                    }
                    commonIndex++;
                }

                return commonIndex;
            }
        }

        /// <summary>
        /// Owns the suggestion window and remembers in _preWord the word it currently serves. Caret
        /// updates, focusing an item and choosing an item all act on that word's highlight and
        /// text.
        /// </summary>
        private class InteliSenseManager
        {
            private System.Windows.Controls.RichTextBox _rtb;
            private WndInteliSence _wndInteliSense;

            private RtbIntelisenserOfQuestion _rtbHelper;

            /// <summary>
            /// Null means no word is being served. ClearPrevFineTune resets it and hides the
            /// window.
            /// </summary>
            private WordForInteliSense _preWord;

            public InteliSenseManager(RtbIntelisenserOfQuestion intelisensers)
            {
                _rtbHelper = (intelisensers);
                _rtb = intelisensers._rtb;

                _wndInteliSense = new WndInteliSence(_rtb);
                _wndInteliSense.EvItemSelected += _wndInteliSense_EvItemSelected;
                _wndInteliSense.IsVisibleChanged += _wndInteliSense_IsVisibleChanged;
                _wndInteliSense.EvItemFocused += _wndInteliSense_EvItemFocused;

            }

            string DbAccount { get { return _rtbHelper.DbAccount; } }
            string Seller
            {
                get
                {
                    if (_seller == null)
                    {
                        // Cached after the first read. If the parent is not an EtWindow, "" is
                        // cached and the lookup is not repeated.
                        EaseTalk.Common.Windows.EtWindow window = _rtb.xFindParentWindow() as EaseTalk.Common.Windows.EtWindow; 
                        if (window != null)
                        {
                            _seller = window.Seller;
                        }
                        else
                        {
                            _seller = "";
                        }
                    }
                    return _seller;
                }
            }

            string _seller;


            void _wndInteliSense_EvItemFocused(object sender, RoutedPropertyChangedEventArgs<InteliSenseData> e)
            {
                // Focusing a candidate re-highlights the part of the word that candidate stands
                // for (reverse words only).
                FineTuneForSelectedCandidate(e.NewValue.InteliSenseFor);
            }



            void _wndInteliSense_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
            {
                if (!_wndInteliSense.IsVisible)
                {
                    // However the window gets hidden, the highlight and _preWord are cleared with
                    // it.
                    ClearPrevFineTune();
                }
            }

            private void _wndInteliSense_EvItemSelected(object sender, RoutedPropertyChangedEventArgs<InteliSenseData> e)
            {

                // Command items carry a DlgExcuteCommand in Tag. The text between the first and
                // second ':' is passed as its argument, or null when there is no ':'.
                if (e.NewValue.Tag is DlgExcuteCommand)
                {
                    DlgExcuteCommand command = e.NewValue.Tag as DlgExcuteCommand;
                    string[] strs = e.NewValue.Text.ToString().Split(':');
                    string word = strs.Length > 1 ? strs[1] : null;
                    command(word);
                }
                else
                {
                    // The range and type are read from _preWord before ClearPrevFineTune sets it
                    // to null.
                    var rangeToReplace = SelectOldTextRangeForReplace(_preWord);
                    var  oldType= _preWord.Type;
                    ClearPrevFineTune(); //总是调用，保证choose时词语被删除了后正确清理
                    // Empties the old word's range, and the range itself stays as the insertion
                    // point.
                    rangeToReplace.Text = "";
                    if (oldType == InteliTypeEnum.Synonym)
                    {
                        InteliSenseForSynonym(e.NewValue.Text.ToString(), rangeToReplace);
                    }
                    else
                    {
                        InteliSenseForQuestion(e.NewValue.Text.ToString(), rangeToReplace);
                    }
                    // Re-takes the snapshot so the inserted text is not reported as a user edit on
                    // the next caret move.
                    _rtbHelper._selChangedAnalyser.Update();
                    SynonymInteliSenser.MarkUse(e.NewValue.Tag as SynonymEntity, _rtbHelper.DbAccount);

                }
            }

            /// <summary>
            /// Example: candidate "foo" becomes "{foo}". The caret then moves to the end of the
            /// inserted text.
            /// </summary>
            private void InteliSenseForQuestion(string toReplace, TextRange rangeToReplace)
            {
                if (!toReplace.StartsWith("{"))
                {
                    toReplace = "{" + toReplace + "}";//这里是针对本工具把proxy相关词从同义词数据库里面去掉后弹出的自动补全的情况，要把{}加上
                }
                rangeToReplace.Text = toReplace;
                _rtb.CaretPosition = rangeToReplace.End;
            }

            private void InteliSenseForSynonym(string toReplace, TextRange rangeToReplace)
            {
                // Example: "{ab}" with candidate "{abc}" inserts "abc". The range is already
                // between braces, so the candidate's own braces would double them.
                if (toReplace.StartsWith("{") && toReplace.EndsWith("}") && _rtb.GetTextBeforePointer(rangeToReplace.Start, 1) == "{" && _rtb.GetTextAfterPointer(rangeToReplace.End, 1) == "}")
                {
                    toReplace = toReplace.Substring(1, toReplace.Length - 2);
                }
                rangeToReplace.Text = toReplace;

                // When a '}' follows, the caret steps past it.
                if (_rtb.GetTextAfterPointer(rangeToReplace.End, 1) == "}")//如果填入的文字后面本来就有｝就不要加了。
                {
                    _rtb.CaretPosition = rangeToReplace.End.GetPositionAtCharOffset(1, LogicalDirection.Forward);
                }
                else
                {
                    _rtb.CaretPosition = rangeToReplace.End;//填入文字后，光标去到填入的文字的后面， nothing will be selected
                }

            }


            /// <summary>
            /// No word clears the state. A first word is shown. A word at a new start or of another
            /// type replaces the old one. Otherwise the same word is updated in place.
            /// </summary>
            public void UpdateInteliSenseOfQuestion(WordForInteliSense word)
            {
                if (word == null)
                {
                    ClearPrevFineTune();
                }
                else if (_preWord == null)
                {
                    ShowStandardInteliSense2(word);
                }
                else if (_preWord.StartIndex != word.StartIndex || _preWord.Type != word.Type)
                {
                    ClearPrevFineTune();
                    ShowStandardInteliSense2(word);
                }
                else
                {
                    UpdateStandardInteliSense2(word);
                }
            }

            public void ShowOrHideStandardQuestionInteliSense()
            {
                // If the window was visible, its IsVisibleChanged handler then clears the
                // highlight and _preWord.
                _wndInteliSense.Hide();
            }

            #region IntelisenseDisplay

            /// <summary>
            /// Stored in an item's Tag, where its presence marks the item as a command rather than
            /// a candidate.
            /// </summary>
            private delegate void DlgExcuteCommand(string meaning);

            /// <summary>
            /// Shows an error when the meaning has no entry or the entry is a meta synonym.
            /// Otherwise the entry is saved for Seller and focus goes to the parent window's own
            /// parent window. The box's parent window is focused in either case.
            /// </summary>
            private void ExcuteCommand(string meaning)
            {
                SynonymEntity entity = meaning.xGetSynonymEntity(DbAccount);
                if (entity == null || entity.IsMetaSynonym())
                {
                    MsgBox.Error("找不到同义词组：" + meaning, _rtb);
                }
                else
                {
                    SynonymEntityEx.SaveToDbAsMasterSynonyms(Seller, entity);
                    RichTextBoxParentWindow.xFindParentWindow().Focus();//传递Focus到主窗口，这样主窗口回到前台
                }
                RichTextBoxParentWindow.Focus();//dialog窗口失去焦点，但是一开始调用的时候又没有Focus掉，这里还是处理一下
            }

            private void AddWordToBackupDb(string word)
            {
                SynonymEntityEx.xAddToBackupSynonymDb(Seller, word);
                RichTextBoxParentWindow.xFindParentWindow().Focus();//传递Focus到主窗口，这样主窗口回到前台
            }

            private Window _richTextBoxParentWindow;
            /// <summary>
            /// Looked up lazily from the box and then cached.
            /// </summary>
            private Window RichTextBoxParentWindow
            {
                get
                {
                    if (_richTextBoxParentWindow == null)
                    {
                        _richTextBoxParentWindow = _rtb.xFindParentWindow();
                    }
                    return _richTextBoxParentWindow;
                }
            }

            /// <summary>
            /// The whole word is the highlight, set before _preWord is replaced so
            /// HighLightStartIndex reads the new word. With highlight false, nothing is painted or
            /// cleared here.
            /// </summary>
            private void ShowSynonymInteliSense2(WordForInteliSense word, bool highlight = true)
            {
                word.HighlightWord = word.FullWord;
                var senseList = SynonymInteliSenser.GetInteliSense(word.FullWord, _rtbHelper.DbAccount).xClone();

                _preWord = word;
                if (highlight)
                {
                    HighlightPrevWord(_preWord);
                }
                _wndInteliSense.MyShow(senseList, DisplaySynonym(word.FullWord));
            }


            /// <summary>
            /// Builds the command row shown with the candidates. A "proxy:" (6 chars) or "p:" (2
            /// chars) prefix is removed. A meta synonym gives no row, a known entry gives an add
            /// command, and an unknown word gives a backup-database command. A blank word gives the
            /// label "无对应词语", which still carries the backup command.
            /// </summary>
            private List<InteliSenseData> DisplaySynonym(string leftText = null)
            {
                List<InteliSenseData> l = new List<InteliSenseData>();
                // The reverse path passes null and gets an empty list.
                if (leftText == null) return l;
                if (leftText.StartsWith("proxy:")) leftText = leftText.Substring(6);
                else if (leftText.StartsWith("p:")) leftText = leftText.Substring(2);


                SynonymEntity entity = leftText.xGetSynonymEntity(DbAccount);
                if (entity != null && entity.IsMetaSynonym()) return l;//metasynonym 去除
                if (entity != null)
                {
                    string text = "添加到同档 : " + leftText;
                    l.Add(new InteliSenseData() { Text = text, Tag = new DlgExcuteCommand(ExcuteCommand) });
                }
                else
                {
                    string text = StringEx.xIsNullOrEmptyOrSpace(leftText) ? "无对应词语" : "停用缩略语 : " + leftText;
                    l.Add(new InteliSenseData() { Text = text, Tag = new DlgExcuteCommand(AddWordToBackupDb) });
                }
                return l;
            }

            private void ShowStandardInteliSense2(WordForInteliSense word)
            {
                if (word.Type == InteliTypeEnum.Synonym)
                {
                    ShowSynonymInteliSense2(word);
                }
                else
                {
                    ShowReverseInteliSense(word , false);
                }
            }

            private void UpdateStandardInteliSense2(WordForInteliSense word)
            {
                if (word.Type == InteliTypeEnum.Synonym)
                {
                    ShowSynonymInteliSense2(word, false);
                }
                else
                {
                    ShowReverseInteliSense(word, true);
                }
            }

            /// <summary>
            /// An empty candidate list clears all state instead of showing an empty window.
            /// HighlightWord is set to null, so nothing is painted until a candidate is focused.
            /// </summary>
            private void ShowReverseInteliSense(WordForInteliSense word, bool showOldSense = false)
            {
                var senseList = SynonymInteliSenser.GetReverseInteliSense(word.LeftPart, word.RightPart, _rtbHelper.DbAccount).xClone();

                if (senseList != null && senseList.Count > 0)
                {
                    // On an update, the old word's background is reset before _preWord is
                    // replaced.
                    if (showOldSense)
                    {
                        ClearBackgroundHighlight(_preWord);
                    }
                    _preWord = word;
                    _preWord.HighlightWord = null;
                    _wndInteliSense.MyShow(senseList, DisplaySynonym(null));
                }
                else
                {
                    ClearPrevFineTune();
                }
            }

            private void FineTuneForSelectedCandidate(string selected)
            {
                if (_preWord == null) return;
                // Synonym words always keep the whole word highlighted, so only reverse words are
                // re-tuned.
                if (_preWord.Type == InteliTypeEnum.ReverseSynonym && selected != _preWord.HighlightWord)
                {
                    ClearBackgroundHighlight(_preWord);
                    _preWord.HighlightWord = selected;
                    HighlightPrevWord(_preWord);
                }
            }

            private void ClearPrevFineTune()
            {
                if (_preWord != null)
                {
                    // Resets the highlight before _preWord is lost, because the range is computed
                    // from it.
                    ClearBackgroundHighlight(_preWord);//出来下拉框就会清理旧词组的Highlight
                    _preWord = null;
                    _wndInteliSense.Hide();
                }
            }

            private void HighlightPrevWord(WordForInteliSense word)
            {
                if (!string.IsNullOrEmpty(word.HighlightWord))
                {
                    // HighlightWord is non-empty here, so the range is the word's span and not the
                    // caret.
                    TextRange range = SelectOldTextRangeForReplace(word);
                    //If text range is collapsed, nothing will be changed.
                    range?.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                }
            }
            private void ClearBackgroundHighlight(WordForInteliSense w)
            {
                try
                {
                    // A negative start means the highlight word no longer touches the caret split,
                    // so there is nothing to reset.
                    if (w.HighLightStartIndex < 0) return;
                    TextRange range = SelectOldTextRangeForReplace(w);
                    if (range == null) return;
                    // Only the Run at the start of the range gets its background reset. Exceptions
                    // are logged instead of thrown.
                    DependencyObject obj = range.Start.Parent;
                    if (obj is System.Windows.Documents.Run)
                    {
                        System.Windows.Documents.Run run = obj as System.Windows.Documents.Run;
                        run.SetValue(TextElement.BackgroundProperty, EditorBackground);
                    }
                }
                catch (System.Exception ex)
                {

                    Log.Exception(ex);
                }
            }

            private TextRange SelectOldTextRangeForReplace(WordForInteliSense word)
            {
                TextRange range;
                try
                {
                    if (string.IsNullOrEmpty(word.HighlightWord))
                    {
                        // With no highlight word, the range is empty at the caret, so replacing it
                        // removes nothing and inserts at the caret.
                        range = _rtb.GetRange(_rtb.CaretPosition, 0);//比如光标移动，也会清理patial hightlight
                    }
                    else
                    {
                        range = _rtb.GetRange(word.HighLightStartIndex, word.HighlightWord.Length);
                    }
                }
                catch
                {
                    // Any failure to build the range yields null.
                    range = null;
                }
                return range;
            }
            #endregion
        }




    }
}
