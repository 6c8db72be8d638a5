/*
 * Searches the seller's goods using the text in the reply editor and refreshes the seller's whole
 * goods list from Taobao. A search runs the trimmed editor text as a keyword. If nothing matches,
 * it falls back in turn to item ids parsed from the text, then to a shortened keyword. Results go
 * to ShowSearchedGoods, which caps them, shows them in the answer control and can pass the keyword
 * to the right panel. The window, menu and busy flag are shared state, and the first two are
 * cached the first time they are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ErenLib.Extensions;
using EaseTalk.TopApi;
using EaseTalk.Help;
using EaseTalk.Common;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using ErenLib.Wpf.Extensions;
using EaseTalk.HistoryChatRecord;

namespace EaseTalk.AssistWindow.Widget.Bottom
{
    /// <summary>
    /// CtlSearchGoods.xaml 的交互逻辑
    /// </summary>
    public partial class CtlSearchGoods : UserControl
    {
        /// <summary>
        /// Marker text: when the first search finds nothing and the keyword contains it, only the
        /// text before its first occurrence is searched again.
        /// </summary>
        private const String KeywordSeparator = "KEYWORD_SEPARATOR";

        private ContextMenu _menuDontUse;

        /// <summary>
        /// Set before the asynchronous download starts and cleared in its callback on both success
        /// and error, so a second refresh request is refused while one is running.
        /// </summary>
        private bool _isRefreshingGoodsInfo = false;

        public CtlSearchGoods()
        {
            InitializeComponent();

            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))//在viStudio设计模式下,无法获取wndAssist对象
            {
                // The check state is loaded from the stored setting, and the Checked/Unchecked
                // handlers write it back. Setting IsChecked here can raise Checked, which only
                // stores the same value again.
                MenuItem item = Menu.xGetMenuItemByName("itemShowGoodsAtRightPanelAfterSearchLink");
                item.IsChecked = Params.Goods.ShowGoodsAtRightPanelAfterSearchLink;
            }
        }


        /// <summary>
        /// Looked up once in the control's resources and then cached; the constructor already needs
        /// it to find the menu item.
        /// </summary>
        private ContextMenu Menu
        {
            get
            {
                if (_menuDontUse == null)
                {
                    _menuDontUse = (FindResource("menu") as ContextMenu);
                }
                return _menuDontUse;
            }
        }

        /// <summary>
        /// 打开应对菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCommands_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            btn.ContextMenu.IsOpen = true;
        }

        private void itemShowGoodsAtRightPanelAfterSearchLink_Checked(object sender, RoutedEventArgs e)
        {
            Params.Goods.ShowGoodsAtRightPanelAfterSearchLink = true;
        }

        private void itemShowGoodsAtRightPanelAfterSearchLink_Unchecked(object sender, RoutedEventArgs e)
        {
            Params.Goods.ShowGoodsAtRightPanelAfterSearchLink = false;
        }

        /// <summary>
        /// 刷新所有宝贝 按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_RefreshGoods_Click(object sender, RoutedEventArgs e)
        {
            DownloadAllGoods(false);
        }

        /// <summary>
        /// If the main nick has no valid key, the key wizard is shown. Its callback downloads only
        /// if the key checks out afterwards, whatever the wizard passes as isOk.
        /// </summary>
        public void DownloadAllGoods(bool downAllGoodsWeight)
        {
            var mainNick = this.Wnd.Desk.SellerMainNick;
            if (TopKeyManager.CheckKey(mainNick))
            {
                DownloadAllGoods(mainNick,downAllGoodsWeight);
            }
            else
            {
                TopKeyManager.ShowSskInputWizard(mainNick, (isOk=> {
                    if (TopKeyManager.CheckKey(mainNick))
                    {
                        DownloadAllGoods(mainNick, downAllGoodsWeight);
                    }
                }) );
            }
        }

        void DownloadAllGoods(String mainNick,bool downAllGoodsWeight)
        {
            if (_isRefreshingGoodsInfo)
            {
                MsgBox.Info("上一次刷新正在进行中,请稍等");
                return;
            }

            // Fictitious (test) nicks are refused before the busy flag is set, so they never block
            // a later refresh.
            if (Params.Goods.NickIsFictitious(mainNick))
            {
                MsgBox.Info("测试账号无法使用下载宝贝功能");
                return;
            }

            _isRefreshingGoodsInfo = true;
            this.Tipper.OkTip("正在从淘宝网下载宝贝信息");

            // The refresh time is stamped when the download starts, so it is recorded even if the
            // download then fails.
            Params.Goods.RefreshTime = BatTime.Now;

            BasicGoodsInfoManager.RefreshGoodsInfosAsync(mainNick, (result) =>
            {
                // A null or empty result means success: the goods table for this nick is rebuilt
                // and the right panel reloads. Any other string is shown as an error. Both paths
                // clear the tip before the busy flag is reset.
                if (String.IsNullOrEmpty(result))//无错误信息
                {
                    this.Tipper.OkTip(null);
                    MsgBox.Info("下载完毕");
                    Params.Goods.CreateTable(mainNick);
                    this.Wnd.ctlRightPanel.RefreshCtlGoods();
                }
                else
                {
                    this.Tipper.OkTip(null);
                    MsgBox.Error("您的宝贝数量是：" + result);
                }

                _isRefreshingGoodsInfo = false;
            });
        }

        private void item_Help_Click(object sender, RoutedEventArgs e)
        {
            HelpManager.ShowHelp("KnowledgeBase/HelpTopic_FindGoods_ConfigShowThemInRightPanel/index.html");
        }

        #region Goods
        private WndAssist _wndDontUse;
        /// <summary>
        /// Found by walking up to the parent window, so it resolves only once the control sits
        /// inside a WndAssist; it is cached after the first lookup.
        /// </summary>
        private WndAssist Wnd
        {
            get
            {
                if (_wndDontUse == null)
                {
                    _wndDontUse = this.xFindParentWindow() as WndAssist;
                }
                return _wndDontUse;
            }
        }

        private BottomPanel.Tipper Tipper { get { return Wnd.ctlBottomPanel.TheTipper; } }

        private CtlAnswer CtlAnswer { get { return Wnd.ctlBottomPanel.ctlAnswer; } }

        /// <summary>
        /// 搜索宝贝
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSearchGoods_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled while the search starts, so a repeated click is ignored. The
            // finally block re-enables it once the call returns, including on early return or
            // exception.
            if (!btnMain.IsEnabled) return;
            btnMain.IsEnabled = false;
            try
            {
                var kw = Wnd.Desk.Editor.GetPureText(withReference: false);
                // The untrimmed text is stored before trimming, so whitespace-only text is still
                // recorded even though it is rejected below.
                Wnd.Desk.Editor.LastSearhLinkKeyword = kw;//记录下来,需要时方便搜索
                kw = kw.Trim();

                if (kw == "")
                {
                    MsgBox.Info("没有检测到文字");
                    return;
                }

                var mainNick = this.Wnd.Desk.SellerMainNick;
                TopKeyManager.AddRequestKeyGoodsSearchProhibitTime(mainNick);

                BasicGoodsInfoManager.UseGoodsInfoByKeyword(mainNick, kw, null, (goodsList) => SearchCallBack(goodsList, kw));
            }
            catch (Exception exp)
            {
                ErenLib.Log.Error("搜索宝贝出错:" + exp.Message, "CtlSearchGoodsInWordingArea", "BtnSearchGoods_Click", 246);
                ErenLib.Log.Exception(exp, "CtlSearchGoodsInWordingArea", "BtnSearchGoods_Click", 247);
            }
            finally
            {
                btnMain.IsEnabled = true;
            }
        }

        /// <summary>
        /// Fallback chain when the keyword finds nothing: search by item ids parsed from the text;
        /// otherwise cut the keyword and search once more. For example, 20 characters with no
        /// separator become the first 10 characters, cut further at Cap.Request if it appears.
        /// </summary>
        private void SearchCallBack(List<GoodsInfoBasic> goodsList, String keyword)
        {
            if (goodsList.Count == 0)
            {
                var richGoodsIds = GetRichGoodsIdsLinkOrNull(keyword);
                if (richGoodsIds.Count > 0)
                {
                    SearchGoods_ByGoodsId(richGoodsIds);
                }
                else
                {
                    // The separator rule takes precedence over the length rule. Text of 15
                    // characters or fewer without the separator is searched again unchanged.
                    if (keyword.Contains(KeywordSeparator))
                    {
                        keyword = SplitStr(keyword, KeywordSeparator);
                    }
                    else if (keyword.Length > 15)
                    {
                        keyword = ConvertKeyword(keyword);
                    }
                    SearchGoods(keyword);
                }
            }
            else
            {
                ShowSearchedGoods(goodsList, keyword);
            }
        }

        private void SearchGoods(String keyword)
        {
            // An empty keyword, such as one produced when the separator is at the very start,
            // shows an empty list without querying.
            if (keyword.Length == 0)
            {
                this.ShowSearchedGoods(new List<GoodsInfoBasic>(), keyword);
            }
            else
            {
                BasicGoodsInfoManager.UseGoodsInfoByKeyword(Wnd.Desk.SellerMainNick, keyword, null, (_gins =>
                {
                    this.ShowSearchedGoods(_gins, keyword);
                }));
            }
        }
        private String ConvertKeyword(String keyword)
        {
            // Integer division: a 21-character keyword keeps its first 10 characters.
            keyword = keyword.Substring(0, keyword.Length / 2);
            if (keyword.Contains(Cap.Request))
            {
                keyword = SplitStr(keyword, Cap.Request);
            }

            return keyword;
        }

        private static String SplitStr(String str, String sp)
        {
            // Callers check Contains first, so startIndex is never negative. For example,
            // "abcKEYWORD_SEPARATORdef" gives "abc".
            int startIndex = str.IndexOf(sp);
            return str.Substring(0, startIndex);
        }

        private void SearchGoods_ByGoodsId(HashSet<long> richGoodsIds)
        {
            var goodIdsStr = richGoodsIds.xToString(",");
            // The IDs are sent as a keyword with the prefix the goods search reads as ids, e.g. IDs 1
            // and 2 give "__iid__1,2". The right panel later searches with this same string.
            var kw = "__iid__" + goodIdsStr;

            BasicGoodsInfoManager.UseGoodsInfoByKeyword(Wnd.Desk.SellerMainNick, kw, null, (_gins) => ShowSearchedGoods(_gins, kw));
        }


        /// <summary>
        /// <para>获取富链中存放的商品id都有那些(如果检测到富链内容的话)</para>
        /// <para>如果检测没有富链内容,就直接返回做null</para>
        /// </summary>
        /// <returns></returns>
        private HashSet<long> GetRichGoodsIdsLinkOrNull(string keyword)
        {
            var richGoodsIds = Statement.ParseNumiids(keyword);
            return richGoodsIds;
        }


        private void ShowSearchedGoods(List<GoodsInfoBasic> goodsList, String keyword)
        {
            ErenLib.Log.Info("获取买家搜索的宝贝开始");
            // The list is cut to its first 100 entries in place, so the caller's list changes too.
            if (goodsList.Count > 100)
            {
                goodsList.xRemoveFromIndex(100);
                this.Tipper.OkTip("太多宝贝符合物流价格,删除了100个保持正常处理", 5);
            }
            this.CtlAnswer.ShowGoods(goodsList);
            // The right panel gets only the keyword and runs its own search; it does not receive
            // this list.
            if (Params.Goods.ShowGoodsAtRightPanelAfterSearchLink)
            {
                ErenLib.Log.Info("右边开始刷新");
                this.Wnd.ctlRightPanel.SearchGoods(keyword);
                ErenLib.Log.Info("右边刷新完毕");
            }
            ErenLib.Log.Info("获取买家搜索的宝贝结束");
        }

        #endregion Goods
    }
}
