/*
 * Shows one goods knowledge entry (title, text, optional picture) in a chat desk and sends its
 * text, or a part the user selected, to the desk's editor. Mouse handlers on the content box
 * record the selection at press and at release. A double-click inserts the text, while a single
 * click that leaves the selection unchanged appends it after the system double-click time. With a
 * picture, the text is captured first and the editor call runs in the callback once the bitmap is
 * loaded. Editing and deleting pass an authority check first, and pin-to-top only raises EvTopMost
 * for the parent to act on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using EaseTalk.Common;
using EaseTalkClientServerShare.Entity;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.FenraTro.ChatDeskNs;
using static EaseTalk.Common.QnHelper;
using ErenLib.Wpf;
using ErenLib.Wpf.Extensions;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    /// <summary>
    /// CtlOneKnowledge.xaml 的交互逻辑
    /// </summary>
    public partial class CtlOneKnowledge : UserControl
    {
        public event EventHandler<GoodsKnowledgeEventArgs> EvDelete;
        /// <summary>
        /// Raised by RaiseTopMost with the entity this control shows at that moment.
        /// </summary>
        public event EventHandler<GoodsKnowledgeEventArgs> EvTopMost;

        #region 模型
        
        /// <summary>
        /// Replaced by Init when an edit returns a new entity, so handlers always read the latest
        /// one.
        /// </summary>
        public GoodsKnowledgeEntity Entity;
        private ChatDesk _desk;

        #endregion

        /////////////////////////////////////////////////////////////////////////////////////////
        public CtlOneKnowledge(GoodsKnowledgeEntity entity, ChatDesk desk)
        {
            InitializeComponent();
            _desk = desk;
            Init(entity);
        }

        #region 模型数据
        
        public bool IsExpanded
        {
            get => expMain.IsExpanded;
            set => expMain.IsExpanded = value;
        }

        #endregion

        #region 重要方法
        // 使用模型设置控件内容
        private void Init(GoodsKnowledgeEntity entity)
        {
            // Init also runs after an edit, so it resets every shown part, not just the fields
            // that changed.
            Entity = entity;

            // 标题
            tblkTitle.Text = entity.Title;
            tboxContent.Text = entity.Content;

            // 图片
            if (!string.IsNullOrEmpty(entity.ImgFileName))
            {
                GoodsKnowledgeImageHelper.ShowImageAsync(entity.ImgFileName, imgContent);
            }
            else
            {
                // Clearing the source matters on re-init: an entity edited to have no picture
                // would otherwise keep showing the old image.
                imgContent.Source = null;
            }
        }

        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            InsertContentInternal();
        }

        private void InsertContentInternal()
        {
            if (string.IsNullOrEmpty(Entity.ImgFileName))
            {
                // In stack mode the mouse-down selection is used (isUseDbClickText false), falling
                // back to the full content.
                if (Params.Goods.IsStackContentInQnEditor)
                {
                    PushContentIntoEditor(GetTranferingContent(false), null);
                }
                else
                {
                    _desk.Editor.InsertContent(GetTranferingContent(true));
                }
            }
            else
            {
                // With a picture, the insert waits until the bitmap is loaded. The text is read
                // when the click happens, as the click handlers clear the selections before the
                // callback runs.
                var txt = GetTranferingContent(!Params.Goods.IsStackContentInQnEditor);
                GoodsKnowledgeImageHelper.ShowImageAsync(Entity.ImgFileName, bm => OnGetBitmapImageForAction(bm, txt));
            }
        }

        /// <summary>
        /// 获取当前执行动作内容，当内容是图片时，仅返回图片关联的文字
        /// </summary>
        private string GetTranferingContent(bool isUseDbClickText)
        {
            // Example: isUseDbClickText true with "ab" selected at mouse-up (length 2) gives "ab",
            // but a one-character selection "a" falls back to Entity.Content. With false, the
            // mouse-down selection is used, and null or empty also falls back to the full content.
            string content = isUseDbClickText ? null : _selectTextAtMouseDown;
            if (isUseDbClickText && _selectTextAtMouseUp != null && _selectTextAtMouseUp.Length > 1)
            {
                content = _selectTextAtMouseUp;
            }
            if (string.IsNullOrEmpty(content)) content = Entity.Content;

            return content;
        }

        private void PushContentIntoEditor(string txt, BitmapImage img)
        {
            _desk.Editor.InsertContentInEditor(txt, img, null);
        }

        // 将文字追加在输入框中
        private void btnInsertAppend_Click(object sender, RoutedEventArgs e)
        {
            AppendContentInternal();
        }

        private void AppendContentInternal()
        {
            if (string.IsNullOrEmpty(Entity.ImgFileName))
            {
                if (Params.Goods.IsStackContentInQnEditor)
                {
                    PushContentIntoEditor(GetTranferingContent(false), null);
                }
                else
                {
                    // 还是考虑其它功能代码可能使用这个方法，所以参数使用要求的样式传进去吧
                    _desk.Editor.InsertContentToEditor(GetTranferingContent(false), true, true);
                }
            }
            else
            {
                // Appending reads the mouse-down selection in both modes, unlike insert, which
                // depends on the stack setting.
                var txt = GetTranferingContent(false);
                GoodsKnowledgeImageHelper.ShowImageAsync(Entity.ImgFileName, bm => OnGetBitmapImageForAppend(bm, txt));
            }
        }

        private void modifyToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Same authority gate as delete; the editor callback passes null when there is nothing
            // to apply, and the control is then left as it is.
            if (Auth.CheckAuthorityOrWarnToContact(_desk.Seller, AuthorityType.V1DotOne_AdminAccount1024))
            {
                WndGoodsKnowledgeEditor.Edit(_desk.Seller, Entity, newEntity =>
                {
                    if (newEntity != null) Init(newEntity);
                });
            }
        }

        // 删除
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (Auth.CheckAuthorityOrWarnToContact(_desk.Seller, AuthorityType.V1DotOne_AdminAccount1024))
            {
                MsgBox.ShowQuestion("确认删除该条销售技巧吗？", "删除提问", "是", (yes, noo) =>
                {
                    if(!yes || noo)
                    {
                        // 删除结果返回值
                        Entity.IsDeleted = true;
                        // The row is kept and only marked deleted, and the image file is removed
                        // afterwards, so deletion relies on the list refresh below to drop this
                        // control.
                        DbHelper.SaveEntity(Entity, true);

                        // 应该清理将不再使用的图片了
                        GoodsKnowledgeImageHelper.DeleteImage(Entity.ImgFileName);

                        DispatcherEx.xInvoke(() =>
                        {
                            // The ancestor lookup can find nothing when the control is not hosted
                            // in that list, hence the null-conditional call.
                            var gk = this.xFindAncestor<CtlGoodsKnowledges>();
                            gk?.Refresh();
                        });
                    }
                }, null, null);
            }
        }

        private void miTopMost_Click(object sender, RoutedEventArgs e)
        {
            RaiseTopMost();
        }

        private void RaiseTopMost()
        {
            var args = new GoodsKnowledgeEventArgs { Entity = Entity };
            EvTopMost?.Invoke(this, args);
        }

        private void userControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // 防止被弹起的 popup 影响键盘事件
            this.xRaiseMouseDownEvent(e);
        }

        private void MiCopyContent_Click(object sender, RoutedEventArgs e)
        {
            // Copied text is the title, a fixed label, a CRLF, then the content, so the title
            // stays on its own first line.
            string txt = Entity.Title + "(以下为文本\r\n" + Entity.Content;
            ClipboardEx.SetTextSafe(txt, false, 2, true, true);
        }

        /// <summary>
        /// 鼠标点击次数
        /// </summary>
        private void userControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(Entity != null)
            {
                // Every press anywhere on the control counts as one use of this entry's EntityId.
                KnowledgeItemClickCountHelper.MarkGoodsUsed(Entity.EntityId);
            }
        }

        private void tboxContent_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The second press of a double-click sets _isDoubleClick first, so its release is
            // ignored here; the flag is cleared again only by the next single press.
            if (e.ChangedButton == MouseButton.Left && !_isDoubleClick)
            {
                _selectTextAtMouseUp = tboxContent.SelectedText;
                // Equal selections mean the click did not drag out a new selection. Example:
                // nothing selected at press ("") and "abc" dragged at release gives no append, and
                // "abc" stays stored for a later button action.
                if (_selectTextAtMouseUp == _selectTextAtMouseDown)
                {
                    // Waiting the system double-click time lets a second press arrive first. A
                    // double-click sets _isDoubleClick before this runs, so the single-click
                    // append is skipped and only the insert happens.
                    DelayCaller.CallAfterDelayInUIThread(() =>
                    {
                        // Re-checked after the delay because a second press may have arrived in
                        // the meantime and already inserted the text.
                        if (!_isDoubleClick)
                        {
                            AppendContentInternal();
                            // Cleared so the next action starts from the full content unless the
                            // user selects again.
                            _selectTextAtMouseDown = null;
                            _selectTextAtMouseUp = null;
                        }
                    }, System.Windows.Forms.SystemInformation.DoubleClickTime);
                }
            }
        }

        private bool _isDoubleClick = false;  // 是否双击
        private bool _isWaitingDbclick = false; // 左键按下后，是否在等待第2次左键按下
        private string _selectTextAtMouseDown = null;   // 左键按下时，选中的文本
        private string _selectTextAtMouseUp = null;   // 左键弹起时，选中的文本

        /// <summary>
        /// Fires for both presses: a ClickCount of 1 records the content box's selection and resets
        /// the double-click flag, and a ClickCount of 2 inserts.
        /// </summary>
        private void tbName_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (e.ClickCount == 2)
                {
                    _isDoubleClick = true;
                    // Insert reads _selectTextAtMouseUp from the earlier release, so a selection
                    // made before the double-click is what gets inserted.
                    InsertContentInternal();

                    _selectTextAtMouseDown = null;
                    _selectTextAtMouseUp = null;
                }
                else
                {
                    _selectTextAtMouseDown = tboxContent.SelectedText;
                    _isDoubleClick = false;
                }
            }
        }

        /// <summary>
        /// Append variant: outside stack mode it calls the UI-thread editor method with the append
        /// flag, since this runs from the image-load callback.
        /// </summary>
        private void OnGetBitmapImageForAppend(BitmapImage img, string txt)
        {
            if (Params.Goods.IsStackContentInQnEditor)
            {
                PushContentIntoEditor(txt, img);
            }
            else
            {
                // 追加到输入内容后面
                _desk.Editor.InsertContentInEditorInUIThread(txt, img, true);
            }
        }

        /// <summary>
        /// Insert variant: outside stack mode it inserts text and bitmap through
        /// InsertContentInEditor with a null third argument, the same call PushContentIntoEditor
        /// makes.
        /// </summary>
        private void OnGetBitmapImageForAction(BitmapImage img, string txt)
        {
            if (Params.Goods.IsStackContentInQnEditor)
            {
                PushContentIntoEditor(txt, img);
            }
            else
            {
                _desk.Editor.InsertContentInEditor(txt, img, null);
            }
        }
        #endregion
    }

    // 执行业务操作事件参数
    public class GoodsKnowledgeEventArgs : EventArgs
    {
        /// <summary>
        /// The entry the event refers to, set from the raising control's current Entity.
        /// </summary>
        public GoodsKnowledgeEntity Entity;
    }
}
