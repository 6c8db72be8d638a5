/*
 * Provides a modal editor for a seller's goods knowledge item, which has a title, text content and
 * an optional image. AddNew and Edit build the window and show it as a dialog. In the callback
 * they pass, each saves a non-null Result through DbHelper.GoodsAddOrUpdate and hands it to the
 * caller. The OK handler validates the inputs through the nested view data, then fills Result from
 * the two text boxes and from the stored image file name held in imgCtl.Tag. The image handlers
 * pick, replace or delete that file and switch which image controls and buttons are visible.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Xceed.Wpf.Toolkit;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Wpf;
using ErenLib.Wpf.Extensions;
using EaseTalk.Common;
using EaseTalk.Common.Windows;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    public partial class WndGoodsKnowledgeEditor  : EtWindow
    {
        #region VD
        /// <summary>
        /// View data for the two text boxes; each SetBinding links a property to a control with a
        /// check that returns a message when the value is invalid and null when it passes.
        /// </summary>
        private class VdWndGoodsKnowledgeEditor : ViewData
        {
            public string Title { get; set; }
            public string Content { get; set; }

            private WndGoodsKnowledgeEditor _wnd;

            public VdWndGoodsKnowledgeEditor(WndGoodsKnowledgeEditor wnd) : base(wnd)
            {
                Title = "";
                Content = "";

                _wnd = wnd;

                SetBinding(nameof(Title), _wnd.tboxTitle, () =>
                {
                    if (string.IsNullOrEmpty(Title))
                        return StaticResHelper.GetString("PLZ_INPUT");
                    else
                        return null;
                });
                // Content may stay empty when an image is shown, because the check also looks at
                // imgCtl.Source; both empty gives the content-or-image message.
                SetBinding(nameof(Content), _wnd.tboxContent, () =>
                {
                    if (string.IsNullOrEmpty(Content) && _wnd.imgCtl.Source == null)
                        return StaticResHelper.GetString("PLZ_INPUT_CONTENT_OR_IMAGE");
                    else
                        return null;
                });
            }
        }
        #endregion


        /// <summary>
        /// Stays null until OK builds an entity; closing by the close button, or pressing OK with
        /// nothing changed, leaves it null, so the dialog callbacks skip saving.
        /// </summary>
        private GoodsKnowledgeEntity Result = null;
        
        /// <summary>
        /// The numIid is not given to the window; it is set on Result only after the dialog, just
        /// before the entity is saved.
        /// </summary>
        public static void AddNew(string seller, long numIid, Action<GoodsKnowledgeEntity> callback)
        {
            var editor = new WndGoodsKnowledgeEditor(seller, null);
            editor.ShowDialog(seller, null, () =>
            {
                if(!editor.Result.IsNull())
                {
                    editor.Result.NumIid = numIid;
                    DbHelper.GoodsAddOrUpdate(editor.Result, true);
                    callback(editor.Result);
                }
            }, false);
        }

        /// <summary>
        /// The ent passed in is not changed; on OK a clone receives the edits, and only that clone
        /// is saved and passed to callback.
        /// </summary>
        public static void Edit(string seller, GoodsKnowledgeEntity ent, Action<GoodsKnowledgeEntity> callback)
        {
            var editor = new WndGoodsKnowledgeEditor(seller, ent);
            editor.ShowDialog(seller, null, () => 
            {
                if (!editor.Result.IsNull())
                {
                    DbHelper.GoodsAddOrUpdate(editor.Result, true);
                    callback(editor.Result);
                }
            }, false);
        }

        #region
        /// <summary>
        /// The entity being edited, or null when adding; btnOK_Click uses it to choose between
        /// cloning and creating.
        /// </summary>
        private GoodsKnowledgeEntity OldEntity=null;
        private VdWndGoodsKnowledgeEditor _vdWnd;
        #endregion

        #region ctor
        private WndGoodsKnowledgeEditor(string seller, GoodsKnowledgeEntity ent = null)
        {
            InitializeComponent();

            Seller = seller;
            _vdWnd = new VdWndGoodsKnowledgeEditor(this);
            // The image area starts collapsed and is shown only once an image exists.
            ShowEmptyImage(false);
            InitContent(ent);
        }
        #endregion
        


        #region Edit


        private void InitContent(GoodsKnowledgeEntity ent)
        {
            OldEntity = ent;

            if (ent != null)
            {
                tboxTitle.Text = ent.Title;
                tboxContent.Text = ent.Content;
                // With an image name the image area is shown and the update button replaces the
                // add button before the bitmap loads.
                if (!string.IsNullOrEmpty(ent.ImgFileName))
                {
                    ShowEmptyImage(true);
                    ShowButtonAdd(false);

                    GoodsKnowledgeImageHelper.ShowImage(ent.ImgFileName, p =>
                    {
                        imgCtl.Source = p;
                        if (p != null)
                        {
                            // Tag is set only when the bitmap loaded, so a missing file leaves Tag
                            // null and the OK handler would then store a null image name.
                            imgCtl.Tag = ent.ImgFileName;
                        }
                    });
                }
            }
        }
        #endregion

        #region 通用
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Result = null;
            Close();
        }
        #endregion

        #region btn OK Click
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Submitable must pass first; if either check returns a message, nothing is built and
            // the window stays open.
            if (_vdWnd.Submitable())
            {
                if (OldEntity != null)
                {
                    // Example: an entity titled "A" reopened and confirmed with no change gives
                    // Result null, so nothing is saved; changing the title to "B" clones it and
                    // the fields below overwrite the clone.
                    if (EntryIsUpdated(OldEntity))
                    {
                        Result = OldEntity.Clone<GoodsKnowledgeEntity>(false);
                    }
                    else
                    {
                        Result = null;
                    }
                }
                else
                {
                    // A new entity comes from EntityHelper.Create with the value
                    // GetOrAddDepartment returns for this seller.
                    Result = EntityHelper.Create<GoodsKnowledgeEntity>(GoodsKnowledgeManager.GetOrAddDepartment(Seller));
                }

                if (Result != null)
                {
                    Result.Title = _vdWnd.Title;
                    Result.Content = _vdWnd.Content;
                    // Tag holds the stored image file name, not the original path the user picked,
                    // or null when there is no image.
                    Result.ImgFileName = imgCtl.Tag as string;
                    EntityHelper.UpdateModifyTick(Result);
                }
                Close();
            }
        }

        private bool EntryIsUpdated(GoodsKnowledgeEntity ent)
        {
            // Title, content and image name are compared as plain strings, so any one differing
            // counts as an update.
            if (ent.Title != _vdWnd.Title || ent.Content != _vdWnd.Content || ent.ImgFileName != imgCtl.Tag as string)
                return true;
            else
                return false;
        }
        #endregion



        #region Events
        private void imgCtl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left double click on a stored image opens it; Process.Start is given the full
            // path from the helper, and failures are logged and shown instead of thrown.
            if (imgCtl.Tag != null && e.ChangedButton == MouseButton.Left)
            {
                if (e.ClickCount == 2)
                {
                    try
                    {
                        Process.Start(GoodsKnowledgeImageHelper.GetFullPath(imgCtl.Tag as string));
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex, "", "");
                        MsgBox.Err(ex.Message);
                    }
                }
            }
        }

        private void btnFile_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region Image
        private void btnAddImage_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled while SetImage runs; SetImage catches its own exceptions, so
            // the button is always enabled again.
            btnAddImage.IsEnabled = false;
            
            var bl=SetImage();

            if (bl)
            {
                //添加按钮
                ShowButtonAdd(false);
            }
            
            btnAddImage.IsEnabled = true;
        }

        private bool SetImage()
        {
            bool re = false;
            try
            {
                //选择位图
                string file = OpenFileDialogEx.GetOpenFileName(SR("pls_select_image"), SR("img_files|*.jpg;*.png;*.bmp|all_files|*.*"));
                // A null name means the file dialog was cancelled; nothing changes and false is
                // returned.
                if (file == null) return false;

                // Files that IsFileLengthMoreKB(1024) flags, and files that cannot be read as a
                // bitmap, raise an exception that the catch below reports.
                if (file.IsFileLengthMoreKB(1024))
                    throw new Exception(SR("a"));

                BitmapImage image = null;
                if (!BitmapImageEx.TryCreateFromFile(file, ref image))
                    throw new Exception(SR("A1"));

                //显示


                imgCtl.Tag = GoodsKnowledgeImageHelper.SaveImageFile(file, imgCtl.Tag as string);
                // Tag is assigned before Source, so if saving the file throws, both keep their
                // previous values.
                imgCtl.Source = image;


                ShowEmptyImage(true);
                re = true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);

                // On failure the image area collapses only when no image is stored; an earlier
                // image stays visible.
                if (imgCtl.Tag == null)
                {
                    ShowEmptyImage(false);
                }

                MsgBox.Err(ex.Message);
            }
            return re;
        }

        private void btnUpdateImage_Click(object sender, RoutedEventArgs e)
        {
            btnUpdateImage.IsEnabled = false;
            // Unlike the add handler, this one leaves the buttons as they are, since the update
            // button is already the one shown.
            SetImage();
            btnUpdateImage.IsEnabled = true;
        }

        private void btnDeleteImage_Click(object sender, RoutedEventArgs e)
        {
            MsgBox.Confirm(SR("IS_DELETE_IMAGE"), SR("WARN"), SR("DELETE"), (yes, noCancel) =>
            {
                if (!yes | noCancel)
                {
                    // The stored file is deleted through the helper and Tag cleared, then the area
                    // collapses and the add button returns.
                    string path = imgCtl.Tag as string;
                    if (!string.IsNullOrEmpty(path))
                    {
                        GoodsKnowledgeImageHelper.DeleteImage(path);
                        imgCtl.Tag = null;
                    }

                    ShowEmptyImage(false);
                    ShowButtonAdd(true);
                }
            });
        }

        /// <summary>
        /// True makes both the image label and the image control visible; false collapses both.
        /// </summary>
        private void ShowEmptyImage(bool v)
        {
            if (v)
            {
                tblkImg.Visibility = System.Windows.Visibility.Visible;
                imgCtl.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                tblkImg.Visibility = System.Windows.Visibility.Collapsed;
                imgCtl.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Exactly one of the add and update buttons is visible after each call.
        /// </summary>
        private void ShowButtonAdd(bool v)
        {
            if(v)
            {
                btnAddImage.Visibility = System.Windows.Visibility.Visible;
                btnUpdateImage.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                btnAddImage.Visibility = System.Windows.Visibility.Collapsed;
                btnUpdateImage.Visibility = System.Windows.Visibility.Visible;
            }
        }
        #endregion
    }
}
