/*
 * Lets a user add or edit a synonym entry, made of a meaning and a content pattern, for a seller
 * account. The static Edit and CreateNew methods check the seller's right and build the window.
 * They show it through SetSellerAndModalPositionInit and pass a result to the callback when it
 * closes, or null if the check fails. The constructor normalizes both fields and wraps the entity
 * in the nested VdWndSynonymEditor. That view data's validation rules parse the content, fill the
 * preview panels and reject duplicate meanings. btnOk_Click sets _isClosedByOkButton, which the
 * close callbacks read to decide whether to return the entity.
 */
using EaseTalk.Common;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Help;
using ErenLib.Extensions;
using ErenLib.Wpf;
using ErenLib.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using EaseTalk.Common.Windows;
using static EaseTalk.Common.QnHelper;
using EaseTalk.Robot.Rule.Parser;

namespace EaseTalk.Robot.Synonym
{
    public partial class WndSynonymEditor:EtWindow 
    {
        /// <summary>
        /// Bound as DataContext and holds the entity being edited, so Result shows the user's edits
        /// even before OK is pressed.
        /// </summary>
        VdWndSynonymEditor _data;
        public EaseTalkClientServerShare.Entity.SynonymEntity Result {get{return _data.Data;}}
        private bool _isAddNew = false;
        string _dbAccount;
        /// <summary>
        /// Set only in btnOk_Click after Submitable passes. Closing through Cancel or the title bar
        /// leaves it false, so the callbacks return null.
        /// </summary>
        bool _isClosedByOkButton;

        public WndSynonymEditor(string account,string seller,SynonymEntity ent = null,string meaning=null)
        {
            InitializeComponent();

            Seller = seller;

            _dbAccount = account;

            // Copies the viewer control's command bindings onto the window, so its commands can
            // run even when focus is outside the viewer.
            this.CommandBindings.AddRange(ctlSynonymViewer.CommandBindings);

            if(ent==null)
            {
                Title = "添加同义词";
                _isAddNew = true;
                ent = EntityHelper.Create<SynonymEntity>("");
                // With a preset meaning only content is left to type, so focus starts in the
                // content box; otherwise it starts in the meaning box.
                if(meaning==null)FocusManager.SetFocusedElement(grdMain, tboxMeaning);
                else FocusManager.SetFocusedElement(grdMain, tboxContent);
            }
            else
            {
                Title = "修改同义词";
                FocusManager.SetFocusedElement(grdMain, tboxContent);
            }

            // A passed meaning replaces the entity's meaning, in edit mode as well.
            if (meaning != null) ent.Meaning = meaning.Trim();
            // Uses the same normalization as btnOk_Click and the content rule. Because it runs
            // before the view data is built, the captured initMeaning is in the same form as later
            // input.
            ent.Meaning = ent.Meaning.xToBanJiaoAndRemoveCharThatAsciiValueLessThan33AndToLower();
            ent.Content = ent.Content.xToBanJiaoAndRemoveCharThatAsciiValueLessThan33AndToLower();

            _data = new VdWndSynonymEditor(ent,this,_dbAccount);
            DataContext = _data;

            ctlSynonymViewer.Init(Seller,account);
        }

        /// <summary>
        /// 该修改不会保存任何东西到数据库，而是创建一个窗口让用户去修改，修改结果通过callback返回（未做修改时为null）
        /// ent:要被修改的ent
        /// </summary>
        public static void Edit(SynonymEntity ent, Window ownerWnd, string dbAccount,string seller, Action<SynonymEntity> callback)
        {
            if (Auth.GotRightFromQnNumberWithMsgBoxNoticeHk(seller))
            {
                // Edits a clone, so cancelling leaves the caller's entity untouched; the original
                // is later compared with Result.
                var copyEnt = ent.Clone<SynonymEntity>(false);
                WndSynonymEditor wnd = new WndSynonymEditor(dbAccount, seller, copyEnt);
                wnd.SetSellerAndModalPositionInit(seller,ownerWnd,()=>
                {
                    // Returns null on cancel and also when the edited copy still Equals the
                    // original.
                    var result = wnd._isClosedByOkButton && !ent.Equals(wnd.Result) ?wnd.Result:null;
                    if(result != null) EntityHelper.UpdateModifyTick(result);
                    callback(result);
                });
            }
            else callback(null);
        }

        /// <summary>
        /// 窗口关闭后会通过callback返回新建的实体
        /// </summary>
        public static void CreateNew(string parentId,string dbAccount,string seller,Window ownerWnd,object meaningobj, Action<SynonymEntity> callback)
        {
            if (Auth.GotRightFromQnNumberWithMsgBoxNoticeHk(seller))
            {
                // A meaningobj that is not a string gives a null meaning, so the window acts as a
                // plain add with focus on the meaning box.
                string meaning = meaningobj as string;
                WndSynonymEditor wnd = new WndSynonymEditor(dbAccount, seller, null, meaning);
                wnd.SetSellerAndModalPositionInit(seller,ownerWnd,()=>
                {
                    var result = wnd._isClosedByOkButton ? wnd.Result : null;//如果没点ok退出，显示值应该为null
                    callback(result);
                });
            }
            else callback(null);
        }

        public void GotoContent(string txt)
        {
            // Raises Click on btnExpand so the collapsed preview opens the same way a user click
            // opens it, before the search keyword is applied.
            if (gbViewer.Visibility == Visibility.Collapsed) btnExpand.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            ctlSynonymViewer.SetSearchKeyWord(txt);
        }

        private void CommandBinding_Executed_ShowMoreOrLess(object sender, ExecutedRoutedEventArgs e)
        {
            // The button label doubles as the toggle state. Any label other than the expand text
            // is treated as expanded and collapses the panel.
            if (btnExpand.Content.ToString() == "加载结果预览")
            {
                btnExpand.Content = "收起";
                gbViewer.Visibility = Visibility.Visible;
            }
            else
            {
                btnExpand.Content = "加载结果预览";
                gbViewer.Visibility = Visibility.Collapsed;
            }
        }

        
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // WPF only allows DialogResult on a window shown with ShowDialog and throws otherwise,
            // hence the xIsModal check.
            if (this.xIsModal()) this.DialogResult = false;
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // While Submitable is false nothing happens and the window stays open.
            if (_data.Submitable())
            {
                _data.Data.Meaning = _data.Data.Meaning.xToBanJiaoAndRemoveCharThatAsciiValueLessThan33AndToLower();
                _data.Data.Content = _data.Data.Content.xToBanJiaoAndRemoveCharThatAsciiValueLessThan33AndToLower();

                EntityHelper.UpdateModifyTick(_data.Data);
                if(this.xIsModal())this.DialogResult = true;
                _isClosedByOkButton = true;
                this.Close();
            }
        }

        private void ctlSynonymViewer_EvSynonomyDoubleClicked(object sender, RoutedPropertyChangedEventArgs<SynonymEntity> e)
        {
            // Inserts the double-clicked meaning in braces, replacing any selection, then moves
            // the caret past it. For example, with the caret in "ab|c" and meaning "x", the text
            // becomes "ab{x}c" with the caret after "}".
            string txt = "{"+e.NewValue.Meaning + "}";
            tboxContent.SelectedText =txt;
            tboxContent.SelectionStart += tboxContent.SelectionLength;
            tboxContent.SelectionLength = 0;
        }

        private void BtnParseTest_Click(object sender, RoutedEventArgs e)
        {
            // Parses the current Result and shows only the number of expanded items.
            var result = SynonymContentPatternParser.ParseContent(Result, true);
            MsgBox.Show(result.Count.ToString());
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpManager.OpenHelp(HelpId.Hd_Content_Edit_Help);
        }

        /// <summary>
        /// 包含所有UI副作用的viewdata
        /// </summary>
        class VdWndSynonymEditor : ViewData
        {
            public SynonymEntity Data{get;private set;}
            public string Meaning{get{return Data.Meaning;}set{Data.Meaning = value;}}
            public string Content { get { return Data.Content; } set { Data.Content = value; } }
            WndSynonymEditor _wnd;

            public VdWndSynonymEditor(SynonymEntity ent, WndSynonymEditor wnd, string dbAccount)
            {
                // Empty content is an error. Otherwise the normalized content is parsed. The
                // result panel shows when the parse returns items and the content has an unescaped
                // "{" or notSample1Items is non-empty; the second panel shows only in the latter
                // case. For example, "a\{b" has only an escaped brace, so the panel stays hidden
                // unless such items exist. Any parse exception becomes the error text.
                AddValidationRule(vm => vm.Prop_Text(nameof(Data.Content)), () =>
                {
                    string result = null;

                    if (Content.xIsNullOrEmpty()) result = ErrMsgs.空;
                    else
                    {
                        try{
                            var cont = Content.xToBanJiaoAndRemoveCharThatAsciiValueLessThan33AndToLower();
                            var contents = SynonymContentPatternParser.Parse(cont, dbAccount, out List<string> notSample1Items);
                            var flag = notSample1Items.xCount() > 0;
                            if (contents != null && contents.Count>0&&(Content.xIndexOfConsiderEscape("{",0,'\\')>=0||flag))
                            {
                                wnd.stackResult.Visibility = Visibility.Visible;
                                wnd.tboxResult.Text = contents.xToCsvStringWithoutEscape();
                                if (flag)
                                {
                                    wnd.stackExceptResult.Visibility = Visibility.Visible;
                                    wnd.tboxExceptResult.Text = notSample1Items.xToCsvStringWithoutEscape();
                                }
                                else
                                {
                                    wnd.stackExceptResult.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                wnd.stackResult.Visibility = Visibility.Collapsed;
                            }
                        }
                        catch (Exception ex){result = ex.Message;}
                    }

                    return result;
                });

                //加入添加规则
                string initMeaning = ent.Meaning;
                // The duplicate lookup is skipped while the meaning equals its starting value, so
                // an edited entry does not clash with itself. On a clash it calls GotoContent
                // through _wnd, which is only assigned after the rules are registered.
                AddValidationRule(vm => vm.Prop_Text(nameof(Data.Meaning)), () =>
                {
                    string result = null;

                    if (Meaning.xIsNullOrEmpty()) result = ErrMsgs.空;
                    else if (Meaning != initMeaning && SynonymEntityEx.ExistsMeaning(Meaning,dbAccount))
                    {
                        result = string.Format("此含义的同义词已经存在：{0}",Meaning);
                        _wnd.GotoContent(Meaning);
                    }

                    return result;
                });

                // Rejects content made only of whitespace.
                AddValidationRule(Prop_All, () =>
                {
                    return !Content.xIsMatch(@"^\s*$") ? null : "内容不合法"; 
                });

                _wnd = wnd;

                Data = ent;
            }
        }
    }
}
