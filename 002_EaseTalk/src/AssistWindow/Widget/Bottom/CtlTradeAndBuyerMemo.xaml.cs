/*
 * Drives the bottom panel for the current seller and buyer, holding an uploadable trade memo in
 * tboxMemo and a locally stored buyer note in tboxBuyerNote, split by a draggable splitter. The
 * constructor restores the saved row heights, and a one-shot Loaded handler finishes setup: it
 * applies reduced mode, shows the flag icon, subscribes to incoming trade data, and builds both
 * context menus. InitMemoBasic decides whether the memo box is editable, showing a key prompt in
 * the box when no key is present. Each upload disables the upload button until its callback
 * re-runs InitMemoBasic with the formatted memo. The buyer note is tracked through a BuyerNoteTag
 * kept in the text box's Tag, and it is saved on lost focus and again before InitBuyerNote
 * switches to another buyer.
 */
using EaseTalk.AssistWindow.Widget.Bottom.BuyerNote;
using EaseTalk.AssistWindow.Widget.Bottom.Memo;
using EaseTalk.AssistWindow.Widget.Right.Order.Data;
using ErenLib.Extensions;
using ErenLib.Wpf.Extensions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace EaseTalk.AssistWindow.Widget.Bottom
{
    public partial class CtlTradeAndBuyerMemo : UserControl
    {
        /// <summary>
        /// Persists the two splitter row heights as star weights under fixed keys, with a default
        /// of 1 that gives an equal split. The getter reads the store on every access. The setter
        /// saves only the numeric Value, so the unit is always rebuilt as Star, and rows dragged to
        /// 2* and 1* are saved as 2 and 1 and restored the same way.
        /// </summary>
        public class LocalParams
        {
            public static GridLength Row1Height
            {
                get
                {
                    double val = ErenLib.Db.Sqlite.PersistentParams.GetParam("CtlTradeAndBuyerMemo_Row1Height", 1d);
                    return new GridLength(val, GridUnitType.Star);
                }
                set { ErenLib.Db.Sqlite.PersistentParams.TrySaveParam("CtlTradeAndBuyerMemo_Row1Height", value.Value); }
            }

            public static GridLength Row2Height
            {
                get
                {
                    double val = ErenLib.Db.Sqlite.PersistentParams.GetParam("CtlTradeAndBuyerMemo_Row2Height", 1d);
                    return new GridLength(val, GridUnitType.Star);
                }
                set { ErenLib.Db.Sqlite.PersistentParams.TrySaveParam("CtlTradeAndBuyerMemo_Row2Height", value.Value); }
            }
        }
        /// <summary>
        /// Backing field for Wnd. A null value here means the ancestor has not been found yet.
        /// </summary>
        WndAssist _wndDontUse = null;
        /// <summary>
        /// Looks up the hosting window lazily by walking up the visual tree. A null result is not
        /// cached, so a lookup made before the control sits in a window is retried on the next
        /// access.
        /// </summary>
        WndAssist Wnd
        {
            get
            {
                if (_wndDontUse == null)
                {
                    _wndDontUse = ErenLib.Wpf.Extensions.DependencyObjectEx.xFindAncestor<WndAssist>(this);
                }
                return _wndDontUse;
            }
        }

        /// <summary>
        /// Holds the buyer main nicks whose memo download from tboxMemo_GotFocus is still running,
        /// so focusing the box again for the same buyer does not start a second download.
        /// </summary>
        private HashSet<string> _downingMemoset;

        public CtlTradeAndBuyerMemo()
        {
            _downingMemoset = new HashSet<string>();
            InitializeComponent();
            // In design mode the persisted heights, the window lookup and the data subscriptions
            // are all skipped, because none of them are available in the designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                rd1.Height = LocalParams.Row1Height;
                rd2.Height = LocalParams.Row2Height;
                // The handler is declared as null first so the lambda can refer to itself and
                // unsubscribe. The setup below therefore runs only on the first Loaded, even if
                // the control is loaded again later.
                RoutedEventHandler onLoaded = null;
                onLoaded = (a, b) =>
                {
                    this.Loaded -= onLoaded;
                    // In reduced mode the memo row gets zero star weight and the splitter is
                    // collapsed, so all the height goes to the buyer note row. The persisted
                    // heights stay as they were, because DragCompleted cannot fire while the
                    // splitter is hidden.
                    if (Wnd.Desk.IsReduce)
                    {
                        rd1.Height = new GridLength(0, GridUnitType.Star);
                        rd2.Height = new GridLength(1, GridUnitType.Star);
                        gsMemo.Visibility = Visibility.Collapsed;
                    }

                    UpdateBtnMemoFlag();
                    // Each new trade record is matched against the current seller and buyer. It is
                    // used only when it carries the tid of that buyer's last trade. ShowMemo is
                    // called with replace set to false, so it fills the memo box only while the
                    // box is blank and never overwrites text the user is typing.
                    AdvanceTradeDataManager.OnNewData += delegate (object sender, NewDataEventArgs e2)
                    {
                        if (e2 == null || e2.Data == null) return;
                        string buymain = Wnd.Desk.BuyerMainNick;
                        string seller = Wnd.Desk.SellerMainNick;
                        if (string.IsNullOrEmpty(buymain) || string.IsNullOrEmpty(seller)) return;

                        BuyerBasicTradeData bb = BasicTradeDataManager.BuyerDataTryGet(seller, buymain);
                        // Checking bb.BuyerMainNick as well as the tid stops cached trade data for
                        // another buyer from filling this buyer's memo.
                        if (bb != null && bb.BuyerMainNick == buymain && bb.GetLastTradeTid(true) == e2.Data.Tid)
                        {
                            this.ShowMemo(e2.Data.SellerMemo, false);
                        }
                    };
                    LoadFavoriteNote();
                    CreateMenuMemo();
                };
                this.Loaded += onLoaded;
                // Saves the buyer note when the box loses focus, but only when it holds text. An
                // emptied note is saved later, when InitBuyerNote calls SaveBuyerNote before
                // switching buyers.
                tboxBuyerNote.LostFocus += (a, b) =>
                {
                    if (!string.IsNullOrEmpty(tboxBuyerNote.Text))
                    {
                        this.SaveBuyerNote();
                        ErenLib.Log.Info($"【备注】{tboxBuyerNote.Text}  {Wnd.Desk.Seller}：已保存 买家【{Wnd.Desk.BuyerMainNick}】的备注");
                    }
                };
            }
        }

        /// <summary>
        /// Shown inside tboxMemo in place of a memo. ClearNoKeyTip and ShowNoKeyTip detect the
        /// prompt by exact text equality, so a memo whose text is exactly this string would be
        /// taken for the prompt.
        /// </summary>
        private const string NoKeyTip = "没有数字钥匙！\r\n\r\n点击设置";

        /// <summary>
        /// The buyermain argument is fallback memo text, used only when the stored memo lookup
        /// returns null; the upload callbacks pass the formatted memo here. Editing is enabled only
        /// when both nicks are present and the key check passes. Otherwise editing is disabled, and
        /// the key prompt is shown only when the key is missing but the seller has a work mode.
        /// </summary>
        public void InitMemoBasic(string buyermain = null)
        {
            string buymain = Wnd.Desk.BuyerMainNick;
            string seller = Wnd.Desk.SellerMainNick;
            bool keyok = EaseTalk.TopApi.TopKeyManager.CheckKey(seller, false);
            bool hasWorkmode = EaseTalk.AssistWindow.NotifyIcon.WorkMode.LicenseHelper.HasWorkMode(seller);

            bool isbuymain = !string.IsNullOrEmpty(buymain) && !string.IsNullOrEmpty(seller) && keyok;
            if (isbuymain)
            {
                // 启用备注
                SetupMemoEditMode();
                ClearNoKeyTip();
                // 加载备注
                string memo = TradeMemoHelper.GetMemoByBuyerNick(seller, buymain);
                // If the stored lookup returns nothing, the caller's text is shown instead. A
                // fresh upload therefore still appears even when the stored memo is not yet
                // available.
                memo = memo ?? buyermain;
                // 展示备注
                ShowMemo(memo, true);
            }
            else
            {
                // The box becomes read-only, but its current text is left in place.
                DisadleMemoEdit();
                if (!keyok && hasWorkmode)
                {
                    ShowNoKeyTip();
                }
            }
        }

        /// <summary>
        /// Checks the button state before writing, so repeated calls do nothing. The button and the
        /// read-only flag always change together.
        /// </summary>
        private void DisadleMemoEdit()
        {
            if (btnMemoUpload.IsEnabled)
            {
                btnMemoUpload.IsEnabled = false;
                tboxMemo.IsReadOnly = true;
            }
        }
        /// <summary>
        /// Mirror of DisadleMemoEdit. It enables the upload button and editing together, and only
        /// when the button is currently disabled.
        /// </summary>
        private void SetupMemoEditMode()
        {
            if (!btnMemoUpload.IsEnabled)
            {
                btnMemoUpload.IsEnabled = true;
                tboxMemo.IsReadOnly = false;
            }
        }
        /// <summary>
        /// Acts only while the prompt is showing. It clears the text, detaches the click handler
        /// that opens the key wizard, and restores the white background.
        /// </summary>
        private void ClearNoKeyTip()
        {
            if (tboxMemo.Text == NoKeyTip)
            {
                tboxMemo.Text = "";
                tboxMemo.PreviewMouseDown -= Tbox_PreviewMouseDown;
                tboxMemo.Background = Brushes.White;
            }
        }

        /// <summary>
        /// Removing the handler before adding it guarantees Tbox_PreviewMouseDown is attached at
        /// most once, however often the prompt is shown.
        /// </summary>
        private void ShowNoKeyTip()
        {
            if (tboxMemo.Text != NoKeyTip)
            {
                tboxMemo.Text = NoKeyTip;
                tboxMemo.PreviewMouseDown -= Tbox_PreviewMouseDown;
                tboxMemo.PreviewMouseDown += Tbox_PreviewMouseDown;
                tboxMemo.Background = Brushes.Pink;
            }
        }

        /// <summary>
        /// Clicking the prompt opens the key wizard for the seller's main nick. On success, editing
        /// is re-enabled and InitMemoBasic runs with no fallback, so it clears the prompt and loads
        /// the stored memo if the key check now passes.
        /// </summary>
        private void Tbox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            string seller = Wnd.Desk.SellerMainNick;
            TopApi.TopKeyManager.ShowSskInputWizard(seller, delegate (bool s)
            {
                if (s)
                {
                    tboxMemo.PreviewMouseDown -= Tbox_PreviewMouseDown;
                    tboxMemo.IsReadOnly = false;
                    btnMemoUpload.IsEnabled = true;
                    InitMemoBasic();
                }
            });
        }


        /// <summary>
        /// Uploads using Replace mode whatever the seller's saved append type is. The upload button
        /// stays disabled until the callback shows the tip, re-initialises the memo and enables the
        /// button again.
        /// </summary>
        private void MenuItem_Replace_Click(object sender, RoutedEventArgs e)
        {
            btnMemoUpload.IsEnabled = false;
            TradeMemoHelper.UploadMemo(Wnd.Desk.Seller, Wnd.Desk.BuyerMainNick, tboxMemo.Text,
                EaseTalk.Common.Params.Memo.AppendTypeEnum.Replace, Wnd.ctlRightPanel, delegate (string FormatedMsg)
                {
                    Wnd.ctlBottomPanel.TheTipper.ShowTip("上传备注成功", 5);
                    InitMemoBasic(FormatedMsg);
                    btnMemoUpload.IsEnabled = true;
                });
        }

        /// <summary>
        /// Same as MenuItem_Replace_Click but forces Before mode, which adds the typed text in
        /// front of the existing memo.
        /// </summary>
        private void MenuItem_Before_Click(object sender, RoutedEventArgs e)
        {
            btnMemoUpload.IsEnabled = false;
            TradeMemoHelper.UploadMemo(Wnd.Desk.Seller, Wnd.Desk.BuyerMainNick, tboxMemo.Text,
                EaseTalk.Common.Params.Memo.AppendTypeEnum.Before, Wnd.ctlRightPanel, delegate (string formatedMsg)
                {
                    InitMemoBasic(formatedMsg);
                    Wnd.ctlBottomPanel.TheTipper.ShowTip("上传备注成功", 5);
                    btnMemoUpload.IsEnabled = true;
                });
        }

        /// <summary>
        /// The menu is refreshed each time it opens, so favourite memos edited elsewhere appear
        /// without reloading the control.
        /// </summary>
        private void tboxMemo_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CreateMenuMemo();
        }
        /// <summary>
        /// Rebuilds the items only when the favourite list differs from the one seen last time,
        /// then sets which upload-mode item is visible. Any exception is shown to the user in a
        /// message box instead of being thrown to the caller.
        /// </summary>
        private void CreateMenuMemo()
        {
            try
            {
                string seller = EaseTalk.Common.Account.AccountHelper.GetMainNick(Wnd.Desk.Seller);
                List<string> preFavMemo = TradeMemoHelper.GetFavMemos(EaseTalk.Common.Account.AccountHelper.GetDbAccount(seller));
                if (IsFavMemoChanged(preFavMemo))
                {
                    CtlTradeAndBuyerMemo_CreateMenuMemo(preFavMemo);
                }

                // When the seller's default mode is Replace, the Replace item is hidden and the
                // Before item, tagged Append, is shown. The menu always offers the mode that the
                // upload button does not use.
                bool replace = EaseTalk.Common.Params.Memo.GetAppendType(Wnd.Desk.Seller) == EaseTalk.Common.Params.Memo.AppendTypeEnum.Replace;
                // The lookup relies on the "Replace" and "Append" Tag strings set in
                // CtlTradeAndBuyerMemo_CreateMenuMemo, so the two places must keep matching.
                MenuItem menuitem = MenuMemo.xGetMenuItemByTag("Replace");
                menuitem.xIsVisible(!replace);
                menuitem = MenuMemo.xGetMenuItemByTag("Append");
                menuitem.xIsVisible(replace);
            }
            catch (System.Exception e)
            {
                EaseTalk.Common.MsgBox.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Clears the menu and rebuilds it in a fixed order: the mode, option, management and help
        /// items, then six flag items tagged with the ints 1 to 5 and 0, then the favourite memos.
        /// </summary>
        private void CtlTradeAndBuyerMemo_CreateMenuMemo(List<string> preFavMemo)
        {
            // This is the same resource that the MenuMemo property returns, so clearing it here
            // changes the menu everyone else sees.
            ContextMenu ctxmenu = this.FindResource("MenuMemo") as ContextMenu;
            ctxmenu.Items.Clear();

            // 默认属性菜单项
            {
                MenuItem replaceMenuItem = new MenuItem();
                replaceMenuItem.Header = "替换备注";
                replaceMenuItem.Click += MenuItem_Replace_Click;
                replaceMenuItem.Tag = "Replace";
                ctxmenu.Items.Add(replaceMenuItem);
                MenuItem beforeMenuItem = new MenuItem();
                beforeMenuItem.Header = "追加到备注前面";
                beforeMenuItem.Click += MenuItem_Before_Click;
                beforeMenuItem.Tag = "Append";
                ctxmenu.Items.Add(beforeMenuItem);
                ctxmenu.Items.Add(new Separator());

                MenuItem menuitem = new MenuItem();
                menuitem.Header = "备注选项";
                menuitem.Click += MenuItem_MemoOption_Click;
                // 给设置菜单项添加一个设置小图标
                Image imgSet = new System.Windows.Controls.Image();
                imgSet.Source = EaseTalk.Asset.AssetImageHelper.GetWpfImage(EaseTalk.Asset.AssetImageEnum.imgOption);
                imgSet.MaxHeight = 20;
                imgSet.MaxWidth = 20;
                imgSet.Margin = new Thickness(3);
                menuitem.Icon = imgSet;
                ctxmenu.Items.Add(menuitem);

                MenuItem menuitemFavMemoMgr = new MenuItem();
                menuitemFavMemoMgr.Header = "管理收藏备注";
                menuitemFavMemoMgr.Click += MenuItem_FavMemoMgr_Click;
                ctxmenu.Items.Add(menuitemFavMemoMgr);
                ctxmenu.Items.Add(new Separator());

                MenuItem menuitemHelpMemo = new MenuItem();
                menuitemHelpMemo.Header = "备注说明";
                menuitemHelpMemo.Click += MenuItem_MemoIntro_Click;
                ctxmenu.Items.Add(menuitemHelpMemo);
                ctxmenu.Items.Add(new Separator());
            }

            // 标记菜单项
            {
                // Flag tags must stay boxed ints, because MenuItem_Flag_Click unboxes them with a
                // direct int cast. Tags 1 to 5 match imgFlag1 to imgFlag5 in get_memoFlagImg, and
                // tag 0 is no flag.
                MenuItem menuitemFlag1 = new MenuItem();
                menuitemFlag1.Header = "橙色";
                menuitemFlag1.Click += MenuItem_Flag_Click;
                menuitemFlag1.Tag = 1;

                Image imgFlag1 = new System.Windows.Controls.Image();
                imgFlag1.Source = EaseTalk.Asset.AssetImageHelper.GetWpfImage(EaseTalk.Asset.AssetImageEnum.imgFlag1);
                imgFlag1.MaxHeight = 20;
                imgFlag1.MaxWidth = 20;
                imgFlag1.Margin = new Thickness(3);
                menuitemFlag1.Icon = imgFlag1;
                ctxmenu.Items.Add(menuitemFlag1);
                MenuItem menuitemFlag2 = new MenuItem();
                menuitemFlag2.Header = "洋红";
                menuitemFlag2.Click += MenuItem_Flag_Click;
                menuitemFlag2.Tag = 2;


                Image imgFlag2 = new System.Windows.Controls.Image();
                imgFlag2.Source = EaseTalk.Asset.AssetImageHelper.GetWpfImage(EaseTalk.Asset.AssetImageEnum.imgFlag2);
                imgFlag2.MaxHeight = 20;
                imgFlag2.MaxWidth = 20;
                imgFlag2.Margin = new Thickness(3);
                menuitemFlag2.Icon = imgFlag2;
                ctxmenu.Items.Add(menuitemFlag2);

                MenuItem menuitemFlag3 = new MenuItem();
                menuitemFlag3.Header = "绿色";
                menuitemFlag3.Click += MenuItem_Flag_Click;
                menuitemFlag3.Tag = 3;

                Image imgFlag3 = new System.Windows.Controls.Image();
                imgFlag3.Source = EaseTalk.Asset.AssetImageHelper.GetWpfImage(EaseTalk.Asset.AssetImageEnum.imgFlag3);
                imgFlag3.MaxHeight = 20;
                imgFlag3.MaxWidth = 20;
                imgFlag3.Margin = new Thickness(3);
                menuitemFlag3.Icon = imgFlag3;
                ctxmenu.Items.Add(menuitemFlag3);

                MenuItem menuitemFlag4 = new MenuItem();
                menuitemFlag4.Header = "蓝色";
                menuitemFlag4.Click += MenuItem_Flag_Click;
                menuitemFlag4.Tag = 4;

                Image imgFlag4 = new System.Windows.Controls.Image();
                imgFlag4.Source = EaseTalk.Asset.AssetImageHelper.GetWpfImage(EaseTalk.Asset.AssetImageEnum.imgFlag4);
                imgFlag4.MaxHeight = 20;
                imgFlag4.MaxWidth = 20;
                imgFlag4.Margin = new Thickness(3);
                menuitemFlag4.Icon = imgFlag4;
                ctxmenu.Items.Add(menuitemFlag4);

                MenuItem menuitemFlag5 = new MenuItem();
                menuitemFlag5.Header = "紫色";
                menuitemFlag5.Click += MenuItem_Flag_Click;
                menuitemFlag5.Tag = 5;

                Image imgFlag5 = new System.Windows.Controls.Image();
                imgFlag5.Source = EaseTalk.Asset.AssetImageHelper.GetWpfImage(EaseTalk.Asset.AssetImageEnum.imgFlag5);
                imgFlag5.MaxHeight = 20;
                imgFlag5.MaxWidth = 20;
                imgFlag5.Margin = new Thickness(3);
                menuitemFlag5.Icon = imgFlag5;
                ctxmenu.Items.Add(menuitemFlag5);

                MenuItem menuItem_FlagNone = new MenuItem();
                menuItem_FlagNone.Header = "无标记";
                menuItem_FlagNone.Click += MenuItem_Flag_Click;
                menuItem_FlagNone.Tag = 0;

                Image imgFlagNone = new System.Windows.Controls.Image();
                imgFlagNone.Source = EaseTalk.Asset.AssetImageHelper.GetWpfImage(EaseTalk.Asset.AssetImageEnum.imgFlag0);
                imgFlagNone.MaxHeight = 20;
                imgFlagNone.MaxWidth = 20;
                imgFlagNone.Margin = new Thickness(3);
                menuItem_FlagNone.Icon = imgFlagNone;
                ctxmenu.Items.Add(menuItem_FlagNone);
            }

            // 收藏备注菜单项
            {
                // The separator and favourite items are added only when the list has entries, so
                // an empty list leaves the menu ending at the flag items.
                if (!preFavMemo.xIsNullOrEmpty())
                {
                    ctxmenu.Items.Add(new Separator());
                    foreach (var memo in preFavMemo.xSafeForEach())
                    {
                        MenuItem menuitem = new MenuItem();
                        menuitem.Tag = memo;
                        // Headers are cut to 20 characters, while Tag keeps the full text. A
                        // 25-character memo shows its first 20 characters followed by the
                        // ellipsis, and clicking it still inserts all 25.
                        menuitem.Header = "• " + (memo.Length > 20 ? memo.Substring(0, 20) + "……" : memo);
                        menuitem.Click += Menuitem_FavoriteMemo_Click;
                        ctxmenu.Items.Add(menuitem);
                    }
                }
            }
        }

        /// <summary>
        /// The flag is stored per seller, not per buyer. Choosing the flag already in effect
        /// returns early without saving or redrawing the icon.
        /// </summary>
        private void MenuItem_Flag_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem != null)
            {
                int fl = (int)menuitem.Tag;
                string seller = Wnd.Desk.Seller;
                int oldflag = EaseTalk.Common.Params.Memo.MemoFlag(seller);
                if (oldflag == fl) return;
                EaseTalk.Common.Params.Memo.SaveFlag(seller, fl);
                UpdateBtnMemoFlag();
            }
        }

        private void MenuItem_FavMemoMgr_Click(object sender, RoutedEventArgs e)
        {
            WndFavMemo.MyShow(Wnd.Desk.Seller);
        }

        /// <summary>
        /// Replaces the memo box text with the full favourite text from Tag and focuses the box.
        /// Nothing is uploaded until the user does so.
        /// </summary>
        private void Menuitem_FavoriteMemo_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem != null)
            {
                string favmemo = menuitem.Tag as string;
                ErenLib.Util.Assert(!string.IsNullOrEmpty(favmemo), "", "Menuitem_FavoriteMemo_Click(sender, e)", "CtlTradeAndBuyerMemo.xaml.cs");
                tboxMemo.Text = favmemo;
                tboxMemo.Focus();
            }
        }

        /// <summary>
        /// The favourite memo list from the last check; it stays null until the first call, which
        /// always reports a change.
        /// </summary>
        private List<string> _preFavMemo = null;
        /// <summary>
        /// Reports a change when there was no previous list, when the counts differ, or when any
        /// current item is missing from the previous list. The current list is stored on every
        /// call. For example, ["a","b"] after ["b","a"] counts as unchanged, so the menu is not
        /// rebuilt.
        /// </summary>
        private bool IsFavMemoChanged(List<string> curFavMemo)
        {
            bool changed = false;
            // A null list is treated as empty, so null after an empty list counts as unchanged.
            curFavMemo = curFavMemo ?? new List<string>();
            if (_preFavMemo == null || curFavMemo.Count != _preFavMemo.Count)
            {
                changed = true;
            }
            else
            {
                foreach (string item in curFavMemo)
                {
                    if (!_preFavMemo.Contains(item))
                    {
                        changed = true;
                        break;
                    }
                }
            }
            _preFavMemo = curFavMemo;
            return changed;
        }

        /// <summary>
        /// Unlike InitMemoBasic, the key check here passes true as its second argument. The upload
        /// runs only when that check succeeds.
        /// </summary>
        private void btnMemoUpload_Click(object sender, RoutedEventArgs e)
        {
            string seller = Wnd.Desk.SellerMainNick;
            if (EaseTalk.TopApi.TopKeyManager.CheckKey(seller, true))
            {
                UploadMemo();
            }
        }


        /// <summary>
        /// Uploads with the seller's saved append type. The button is disabled first and re-enabled
        /// in the success callback. The catch only covers exceptions thrown synchronously by the
        /// upload call.
        /// </summary>
        private void UploadMemo()
        {
            btnMemoUpload.IsEnabled = false;
            try
            {
                string memo = tboxMemo.Text;
                TradeMemoHelper.UploadMemo(Wnd.Desk.Seller, Wnd.Desk.BuyerMainNick, memo, EaseTalk.Common.Params.Memo.GetAppendType(Wnd.Desk.Seller), Wnd.ctlRightPanel,
                    delegate (string FormatedMemo)
                    {
                        InitMemoBasic(FormatedMemo);
                        btnMemoUpload.IsEnabled = true;
                        Wnd.ctlBottomPanel.TheTipper.ShowTip("上传备注成功", 5);
                    });
            }
            catch (System.Exception e)
            {
                btnMemoUpload.IsEnabled = true;
                ErenLib.Log.Exception(e, "UploadMemo()", "CtlTradeAndBuyerMemo.xaml.cs");
            }

        }


        /// <summary>
        /// Re-runs InitBuyerNote for the current buyer, which also saves any pending edit and
        /// re-reads the tooltip option.
        /// </summary>
        internal void ReloadBuyerNote()
        {
            InitBuyerNote(Wnd.Desk.BuyerMainNick, Wnd.Desk.Seller);
        }

        /// <summary>
        /// Saves both rows after each drag, because the two star weights only make sense as a pair.
        /// </summary>
        private void gsMemo_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            LocalParams.Row1Height = rd1.Height;
            LocalParams.Row2Height = rd2.Height;
        }

        #region  备注选项
        /// <summary>
        /// Opens the options on the memo page. The callback redraws the flag icon, since the flag
        /// may have been changed there.
        /// </summary>
        private void MenuItem_MemoOption_Click(object sender, RoutedEventArgs e)
        {
            EaseTalk.Options.WndOption.MyShow(Wnd.Desk.Seller, Wnd, EaseTalk.Options.OptionEnum.Memo, delegate ()
             {
                 UpdateBtnMemoFlag();
             }); ;
        }

        private void MenuItem_MemoIntro_Click(object sender, RoutedEventArgs e)
        {
            EaseTalk.Help.HelpManager.ShowHelp("备注说明");
        }

        /// <summary>
        /// Opens the button's own context menu on a normal click, instead of requiring a right
        /// click.
        /// </summary>
        private void btnMemoCtxMenu_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            btn.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Looks up the resource on each access instead of caching it, so it always matches the
        /// menu that CtlTradeAndBuyerMemo_CreateMenuMemo rebuilt.
        /// </summary>
        private ContextMenu MenuMemo
        {
            get
            {
                return this.FindResource("MenuMemo") as ContextMenu;
            }
        }

        /// <summary>
        /// Runs the update through the dispatcher, because it can be called from the trade data
        /// event. With replace set to false it writes only when the box is blank or whitespace. A
        /// null memo becomes an empty string.
        /// </summary>
        private void ShowMemo(string memo, bool replace)
        {
            ErenLib.Wpf.Extensions.DispatcherEx.xInvoke(() =>
            {
                if (replace || tboxMemo.Text.Trim() == "")
                {
                    tboxMemo.Text = memo ?? "";
                }
            });
        }

        /// <summary>
        /// When the box is empty and no download is already running for this buyer, fetches the
        /// memo on a long-running task. After the await it writes only if the desk still shows the
        /// same buyer and the text differs. The download is appended to whatever was typed
        /// meanwhile, so typing "x" during a download of "abc" gives "xabc".
        /// </summary>
        private async void tboxMemo_GotFocus(object sender, RoutedEventArgs e)
        {
            string buyermain = Wnd.Desk.BuyerMainNick;
            if (string.IsNullOrEmpty(tboxMemo.Text) && !_downingMemoset.Contains(buyermain))
            {
                _downingMemoset.Add(buyermain);
                string downMemo = await Task.Factory.StartNew(() => TradeMemoHelper.GetMemoByBuyerNick(Wnd.Desk.SellerMainNick, buyermain, null), TaskCreationOptions.LongRunning);
                string curMemo = tboxMemo.Text;
                if (Wnd.Desk.BuyerMainNick == buyermain && curMemo != downMemo)
                {
                    tboxMemo.Text = curMemo + downMemo;
                }
                _downingMemoset.Remove(buyermain);
            }
        }

        #region 备注标记
        /// <summary>
        /// Shows the seller's saved flag on imgFlag. Any failure is only logged, so a missing
        /// setting leaves the previous icon in place.
        /// </summary>
        private void UpdateBtnMemoFlag()
        {
            try
            {
                int flag = EaseTalk.Common.Params.Memo.MemoFlag(Wnd.Desk.Seller);
                imgFlag.Source = get_memoFlagImg(flag);
            }
            catch (System.Exception e)
            {
                ErenLib.Log.Exception(e, "在DrasaTec.CS.AssistMon.Widget.Advance.Memo.MemoBox.UpdateBtnMemoFlag()方法中发生异常:", "CtlTradeAndBuyerMemo.xaml.cs");
            }

        }
        /// <summary>
        /// Maps flags 1 to 5 to their images. Every other value, including 0 and out-of-range
        /// numbers, gets the no-flag image.
        /// </summary>
        private ImageSource get_memoFlagImg(int flag)
        {
            switch (flag)
            {
                case 1:
                    return EaseTalk.Asset.AssetImageHelper.GetWpfImage(EaseTalk.Asset.AssetImageEnum.imgFlag1);
                case 2:
                    return EaseTalk.Asset.AssetImageHelper.GetWpfImage(EaseTalk.Asset.AssetImageEnum.imgFlag2);
                case 3:
                    return EaseTalk.Asset.AssetImageHelper.GetWpfImage(EaseTalk.Asset.AssetImageEnum.imgFlag3);
                case 4:
                    return EaseTalk.Asset.AssetImageHelper.GetWpfImage(EaseTalk.Asset.AssetImageEnum.imgFlag4);
                case 5:
                    return EaseTalk.Asset.AssetImageHelper.GetWpfImage(EaseTalk.Asset.AssetImageEnum.imgFlag5);
                default:
                    return EaseTalk.Asset.AssetImageHelper.GetWpfImage(EaseTalk.Asset.AssetImageEnum.imgFlag0);
            }
        }
        #endregion

        #region 买家备注
        /// <summary>
        /// Stored in tboxBuyerNote.Tag to tie the text box to the buyer and seller whose note it
        /// shows. Note holds the last loaded or saved text, which SaveBuyerNote compares against to
        /// detect edits.
        /// </summary>
        private class BuyerNoteTag
        {
            public string BuyerMain;
            public string Seller;
            public string Note;
            public EaseTalkClientServerShare.Entity.BuyerNote.BuyerNoteEntity NoteEntity; // 可空
        }

        /// <summary>
        /// Does nothing while Tag is null. Otherwise it compares the trimmed text with the tag's
        /// Note. With no entity it adds a record and keeps the returned entity, so the next save
        /// updates instead of adding. With an entity it updates that record. Failures are logged
        /// and shown as a warning instead of being thrown.
        /// </summary>
        private void SaveBuyerNote()
        {
            if (tboxBuyerNote.Tag != null)
            {
                string note = "";
                string buyermain = "";
                string seller = "";
                try
                {
                    note = tboxBuyerNote.Text.Trim();
                    BuyerNoteTag nottag = tboxBuyerNote.Tag as BuyerNoteTag;
                    if (note != nottag.Note)  // 可判断是否值发生变化
                    {
                        if (nottag.NoteEntity == null)  // 表明没有这个买家的备注或者以前设置过也是空串
                        {
                            seller = nottag.Seller;
                            buyermain = nottag.BuyerMain;
                            nottag.NoteEntity = BuyerNoteHelper.Add(buyermain, seller, note);
                            nottag.Note = note;
                        }
                        else
                        {
                            nottag.Note = note;
                            BuyerNoteHelper.Update(note, nottag.NoteEntity);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ErenLib.Log.Exception(ex, "BuyerNote_SaveNote", "CtlTradeAndBuyerMemo.xaml.cs");
                    string msg = string.Format("保存 卖家：{0} 的买家 {1} 的备注 {2} 失败！", seller, buyermain, note);
                    ErenLib.Log.Error(msg, "BuyerNote_SaveNote", "CtlTradeAndBuyerMemo.xaml.cs");
                    EaseTalk.Common.MsgBox.ShowWarning(msg);
                }

            }
        }

        /// <summary>
        /// The previous buyer's edit is saved first, while Tag still points at that buyer. Tag is
        /// then cleared, so any save before the new tag is set does nothing. An empty buyer nick
        /// clears and disables the box. Otherwise the trimmed stored note is loaded and a new tag
        /// is set for it.
        /// </summary>
        internal void InitBuyerNote(string buyermain, string seller)
        {
            SaveBuyerNote();
            tboxBuyerNote.Tag = null;
            if (string.IsNullOrEmpty(buyermain))
            {
                tboxBuyerNote.Text = "";
                tboxBuyerNote.Tag = null;
                tboxBuyerNote.IsEnabled = false;
                tboxBuyerNote.ToolTip = null;
            }
            else
            {
                tboxBuyerNote.IsEnabled = true;
                var buyernote = BuyerNoteHelper.GetNoteInfo(buyermain, seller);
                string note = buyernote?.Note ?? "";
                note = note.Trim();
                tboxBuyerNote.Text = note;
                tboxBuyerNote.Tag = new BuyerNoteTag() { BuyerMain = buyermain, Note = note, Seller = seller };
                // The detail tooltip is a per-seller option, and it is re-read each time a buyer
                // is loaded.
                if (EaseTalk.Common.Params.BuyerNote.IsShowToolTip(seller))
                {
                    tboxBuyerNote.ToolTip = BuyerNote.WndDetail.CreateToolTip(buyermain, seller);
                }
                else
                {
                    tboxBuyerNote.ToolTip = null;
                }
            }
        }

        private void tboxBuyerNote_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            LoadFavoriteNote();
        }

        private void btnDetailBuyerNote_Click(object sender, RoutedEventArgs e)
        {
            WndDetail.MyShow(Wnd.Desk.BuyerMainNick, Wnd.Desk.Seller);
        }

        /// <summary>
        /// Builds the buyer note menu from the seller account's favourite notes, and only when
        /// their text set has changed. It puts the management, option and help items first, then
        /// the favourites under a separator.
        /// </summary>
        private void LoadFavoriteNote()
        {
            var favnoteEntys = EaseTalk.AssistWindow.Widget.Bottom.BuyerNote.BuyerNoteHelper.GetFavorite(BuyerNoteHelper.GetAccount(Wnd.Desk.SellerMainNick));
            if (IsFavoriteNoteChanged(favnoteEntys))
            {
                ContextMenu ctxmenu = this.FindResource("CtxmenuFavBuyerNote") as ContextMenu;
                ctxmenu.Items.Clear();

                MenuItem menuitemMgr = new MenuItem();
                menuitemMgr.Header = "管理备注收藏";
                menuitemMgr.Click += Menuitem_FavNoteMgr_Click;
                ctxmenu.Items.Add(menuitemMgr);

                MenuItem menuitemOption = new MenuItem();
                menuitemOption.Header = "备注选项";
                menuitemOption.Click += MenuItem_FavoriteNoteOption_Click;

                Image imgOption = new System.Windows.Controls.Image();
                imgOption.Source = EaseTalk.Asset.AssetImageHelper.GetWpfImage(EaseTalk.Asset.AssetImageEnum.imgOption);
                imgOption.MaxHeight = 20;
                imgOption.MaxWidth = 20;
                imgOption.Margin = new Thickness(3);
                menuitemOption.Icon = imgOption;
                ctxmenu.Items.Add(menuitemOption);

                MenuItem menuitemHelp = new MenuItem();
                menuitemHelp.Header = "备注收藏说明";
                menuitemHelp.Click += Menuitem_FavoriteNoteHelp_Click;
                ctxmenu.Items.Add(menuitemHelp);

                if (!favnoteEntys.xIsNullOrEmpty())
                {
                    ctxmenu.Items.Add(new Separator());
                    foreach (var fav in favnoteEntys.xSafeForEach())
                    {
                        MenuItem item = new MenuItem();
                        string memo = fav.Note;
                        item.Tag = memo;
                        // Uses the same 20-character header cut as the memo favourites, with the
                        // full note kept in Tag.
                        item.Header = "• " + (memo.Length > 20 ? memo.Substring(0, 20) + "……" : memo);
                        item.Click += Menuitem_FavoriteNote_Click;
                        ctxmenu.Items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the options on the buyer note page. The callback reloads the note so a changed
        /// tooltip setting takes effect at once.
        /// </summary>
        private void MenuItem_FavoriteNoteOption_Click(object sender, RoutedEventArgs e)
        {
            EaseTalk.Options.WndOption.MyShow(Wnd.Desk.Seller, Wnd, EaseTalk.Options.OptionEnum.BuyerNote, delegate ()
            {
                ReloadBuyerNote();
            }); ;
        }

        private void Menuitem_FavoriteNoteHelp_Click(object sender, RoutedEventArgs e)
        {
            EaseTalk.Help.HelpManager.ShowHelp("买家备注收藏");
        }

        /// <summary>
        /// Puts the full favourite text into the note box and focuses it. The note is saved later
        /// on lost focus, or when the buyer changes.
        /// </summary>
        private void Menuitem_FavoriteNote_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;
            if (menuitem != null)
            {
                string favnote = menuitem.Tag as string;
                ErenLib.Util.Assert(!string.IsNullOrEmpty(favnote), "", "Menuitem_FavoriteNote_Click(sender, e)", "CtlTradeAndBuyerMemo.xaml.cs");
                tboxBuyerNote.Text = favnote;
                tboxBuyerNote.Focus();
            }
        }

        private void Menuitem_FavNoteMgr_Click(object sender, RoutedEventArgs e)
        {
            BuyerNote.WndBuyerNoteMgr.MyShow(Wnd.Desk.Seller);
        }

        /// <summary>
        /// The set of favourite note texts from the last check; it stays null until the first call,
        /// which always reports a change.
        /// </summary>
        private HashSet<string> _preFavoriteNoteSet = null;
        /// <summary>
        /// Compares sets of note texts, so both order and duplicates are ignored. Notes
        /// ["a","a","b"] form {a,b}, which matches a previous {b,a}, so the menu is kept. A null
        /// list is treated as empty, and the current set is stored on every call.
        /// </summary>
        private bool IsFavoriteNoteChanged(List<EaseTalkClientServerShare.Entity.BuyerNote.FavoriteNoteEntity> curFavorites)
        {
            bool changed = false;
            curFavorites = curFavorites ?? new List<EaseTalkClientServerShare.Entity.BuyerNote.FavoriteNoteEntity>();
            var curFavoriteNoteSet = ErenLib.Extensions.HashSetEx.Create(curFavorites.Select(x => x.Note));
            if (_preFavoriteNoteSet == null || curFavoriteNoteSet.Count != _preFavoriteNoteSet.Count)
            {
                changed = true;
            }
            else
            {
                foreach (string item in curFavoriteNoteSet)
                {
                    if (!_preFavoriteNoteSet.Contains(item))
                    {
                        changed = true;
                        break;
                    }
                }
            }
            _preFavoriteNoteSet = curFavoriteNoteSet;
            return changed;
        }

        #endregion

        #endregion


    }
}
