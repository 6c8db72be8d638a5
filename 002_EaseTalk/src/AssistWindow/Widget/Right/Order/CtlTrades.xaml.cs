/*
 * Shows the current buyer's trades in a panel, grouped into four status categories (unpaid,
 * awaiting shipment, shipped, other) and split into pages by an estimated row budget. A reload can
 * come from the buyer-changed event, from selecting this control's tab, from a 500 ms timer, or
 * from a refresh link. Reload skips all work while the view is hidden unless forced, and it only
 * fetches again when the buyer differs from _preBuyer. Fetch loads the basic trade data and picks
 * a result pane. FetchNo then clicks a category link, whose handler calls Redivid to build the
 * pages and init the pager. The pager's page change leads to ShowPageWithCache, which loads
 * address, rate and goods data in parallel and fills the list only if the page, buyer and category
 * fingerprint is unchanged. The batch actions (weight, free postage, memo) all read the shared
 * _checkedTids set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ErenLib.Misc;
using ErenLib.Wpf.Controls;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.FenraTro.ChromeDebugger.Helper;
using ErenLib.Extensions;
using EaseTalk.TopApi.TradeNs;
using EaseTalk.Common;
using EaseTalk.AssistWindow.Widget.Right.Order.Data;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using ErenLib.Wpf.Extensions;
using EaseTalk.TopApi;
using EaseTalkClientServerShare;
using EaseTalk.AssistWindow.Widget.Right.Goods;

namespace EaseTalk.AssistWindow.Widget.Right.Order {
    /// <summary>
    /// 交易区域中的订单列表展示控件
    /// </summary>
    public partial class CtlTrades : UserControl {
        #region LocalParams: *高度参数
        /// <summary>
        /// Keeps the two grid row heights of the knowledge split view in the SQLite parameter
        /// store. Each defaults to 1.0, and the getters always rebuild a Star GridLength. Only the
        /// numeric Value is saved, so a stored height is always read back as a star proportion.
        /// </summary>
        class LocalParams {
            public static GridLength Row1Height {
                get {
                    double h = ErenLib.Db.Sqlite.PersistentParams.GetParam("订单详情面板_订单列表_订单商品列表_高度", 1.0);
                    return new GridLength(h, GridUnitType.Star);
                }
                set {
                    ErenLib.Db.Sqlite.PersistentParams.TrySaveParam("订单详情面板_订单列表_订单商品列表_高度", value.Value);
                }
            }

            public static GridLength Row2Height {
                get {
                    double h = ErenLib.Db.Sqlite.PersistentParams.GetParam("订单详情面板_订单列表_组合商品列表_高度", 1.0);
                    return new GridLength(h, GridUnitType.Star);
                }
                set {
                    ErenLib.Db.Sqlite.PersistentParams.TrySaveParam("订单详情面板_订单列表_组合商品列表_高度", value.Value);
                }
            }
        }
        #endregion

        ChatDesk _desk; // 买卖双方及接待人信息

        RightPanel _rightPanel; // 右侧面板控件

        // 轮询定时器，用于定期检查并刷新展示订单列表控件
        NoReEnterTimer _timer;

        /// <summary>
        /// 当前正在展示订单的买家昵称，为null表示未展示任何订单列表
        /// </summary>
        string _preBuyer = null;


        /// <summary>
        /// 所有交易界面中
        /// 如果用户手工无指定某一页
        /// 或者选定的分类中并不包含指定页
        ///     则使用此页作为默认选中的页
        /// </summary>
        int _defaultPageNo = -1;

        /// <summary>
        /// 需要定位的交易ID
        /// </summary>
        long _pageContainsTid = -1;

        /// <summary>
        /// Latest fetched trade data for the buyer, set by FetchNo. The category click handlers and
        /// the weight calculation read their lists from it.
        /// </summary>
        BuyerBasicTradeData _basicTradeData;

        /// <summary>
        /// 在此CtlTrades所在的选项卡
        /// </summary>
        public bool IsTabSelected {
            get {
                // Gives false when no ancestor TabItem can be found, for example before the
                // control is in the visual tree.
                return ParentTab?.IsSelected ?? false;
            }
        }

        /// <summary>
        /// 此CtlTrades所在的下级选项卡
        /// </summary>
        System.Windows.Controls.TabItem _parentTabDontUse = null;

        /// <summary>
        /// 在此CtlTrades所在的选项卡
        /// </summary>
        public TabItem ParentTab {
            get {
                // The lookup is cached only once it finds a tab. A null result is looked up again
                // on the next access.
                if (_parentTabDontUse == null) {
                    _parentTabDontUse = this.xFindAncestorFromMe<TabItem>();
                }

                return _parentTabDontUse;
            }
        }

        /// <summary>
        /// 每页展示订单数（更小的单位是“块”，更大的单位是“页”）
        /// </summary>
        const int SectionsPerPage = 6;
        /// <summary>
        /// 当前勾选的交易ID
        /// </summary>
        HashSet<long> _checkedTids = null;


        /// <summary>
        /// 当前分类下的全部交易
        /// </summary>
        List<BasicTradeData> _catalogTrades = null;

        /// <summary>
        /// 全量的分页集合
        /// </summary>
        List<List<BasicTradeData>> _pagerTrades = null;

        /// <summary>
        /// 当前选中的交易分类按钮
        /// </summary>
        Hyperlink _selectedCatalogHyperLink = null;

        /// <summary>
        /// 需要高亮展示的交易分类按钮
        /// </summary>
        Hyperlink _highlightLink = null;

        /// <summary>
        /// 在右侧面板
        /// </summary>
        RightPanel _rpDontUse = null;

        /// <summary>
        /// 在右侧面板
        /// </summary>
        public RightPanel RightPanelInst {
            get {
                // Same lazy lookup as ParentTab, using xFindAncestor. A null result is not cached,
                // so the search repeats until it succeeds.
                if (_rpDontUse == null) {
                    _rpDontUse = this.xFindAncestor<RightPanel>();
                }
                return _rpDontUse;
            }
        }

        /// <summary>
        /// 订单列表
        /// </summary>
        /// <param name="assist"></param>
        public CtlTrades(WndAssist assist) {
            // Sets up the event sources that drive Reload (buyer change, timer, tab selection) and
            // the pager that drives ShowPage.
            InitializeComponent();

            _desk = assist.Desk;
            _rightPanel = assist.ctlRightPanel;


            // A buyer switch in the chat desk triggers a Reload, which fetches trades because the
            // buyer no longer matches _preBuyer.
            _desk.EvBuyerChanged += new EventHandler<BuyerChangedEventArgs>(_desk_EvBuyerChanged);

            _timer = new NoReEnterTimer(TimerLoop, 500, 2000); // 2秒后开始轮询，之后每 500 ms检查一次

            pager.EvPageNumberChanged += Pager_PageChanged;

            // Listens on the whole right panel's tab control, so this fires for every tab change.
            // The handler filters for this control's own tab.
            _rightPanel.tabControl.SelectionChanged += TabControl_SelectionChanged;

            // The knowledge panel starts hidden, so the trade list gets the full height until
            // ShowGoodsKnowledge is called.
            SetGoodsKnowledgeVisibility(false);

            ctlGoodsKnowledges.ShowInTrade();
            ctlGoodsKnowledges.btnClose.Click += BtnGoodsKnowledgesClose_Click;
        }

        /// <summary>
        /// 显示某条交易的商品知识库
        /// </summary>
        /// <param name="tid"></param>
        public void ShowGoodsKnowledge(long tid) {
            SetGoodsKnowledgeVisibility(true);
            ctlGoodsKnowledges.ShowKnowledge(tid, _desk);
        }

        private void BtnGoodsKnowledgesClose_Click(object sender, RoutedEventArgs e) {
            SetGoodsKnowledgeVisibility(false);
        }

        /// <summary>
        /// When shown, the two rows take their persisted star heights. When hidden, row 1 takes all
        /// star space and row 2 collapses to Auto around the collapsed knowledge control.
        /// </summary>
        private void SetGoodsKnowledgeVisibility(bool visible) {
            if (visible) {
                ctlGoodsKnowledges.Visibility = System.Windows.Visibility.Visible;
                splitter.Visibility = System.Windows.Visibility.Visible;
                rd1.Height = LocalParams.Row1Height;
                rd2.Height = LocalParams.Row2Height;
            }
            else {
                ctlGoodsKnowledges.Visibility = System.Windows.Visibility.Collapsed;
                splitter.Visibility = System.Windows.Visibility.Collapsed;
                rd1.Height = new GridLength(1, GridUnitType.Star);
                rd2.Height = new GridLength(0, GridUnitType.Auto);
            }

        }

        /// <summary>
        /// 辅助处理
        /// 当选项卡切换时
        /// 判断是否在当前买家的选项卡
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            System.Windows.Controls.TabControl tc = sender as System.Windows.Controls.TabControl;

            // Guards against a non-TabControl sender and an empty or unselected tab control before
            // indexing Items.
            if (tc == null || tc.Items == null || tc.Items.Count == 0 || tc.SelectedIndex < 0) return;

            System.Windows.Controls.TabItem ti = tc.Items[tc.SelectedIndex] as System.Windows.Controls.TabItem;

            // Reloads only when the newly selected tab is the one holding this control. Reload
            // still returns early if the desk is minimized or invalid.
            if (ti == this.ParentTab) {
                Reload(); // 第一次进入，则需要刷新一次
            }
        }

        /// <summary>
        /// 页码按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Pager_PageChanged(object sender, ErenLib.Wpf.Controls.PageChangedEventArgs e) {
            ShowPage(e.NewPageNo);
        }

        /// <summary>
        /// 缓存键生成
        /// </summary>
        private string CreateCurrentFingerprint() {
            // Builds a key such as "2_buyerA_待发货" from the page number, buyer and highlighted
            // category. If no category link is highlighted, "全" is used.
            string cur = "全";

            if (lkUnPay == _highlightLink) {
                cur = "待付款";
            }
            else if (lkUnSend == _highlightLink) {
                cur = "待发货";
            }
            else if (lkUnReceive == _highlightLink) {
                cur = "已发货";
            }
            else if (lkOther == _highlightLink) {
                cur = "其他";
            }

            // ShowPageWithCache compares this value before and after its awaits, so any page,
            // buyer or category change during loading makes the result stale.
            return string.Format("{0}_{1}_{2}", pager.PageNo, _desk.Buyer, cur);
        }

        /// <summary>
        /// 展示当前交易分类下的指定交易分页
        /// </summary>
        /// <param name="page"></param>
        private void ShowPage(int page) {
            // Page numbers are 1-based and must fall within the pages built by Redivid.
            ErenLib.Util.Assert(page >= 1 && page <= _pagerTrades.Count);

            ShowPageWithCache(CreateCurrentFingerprint(), _pagerTrades[page - 1], FillTradesList);
        }

        /// <summary>
        /// 全量填充订单列表控件
        /// </summary>
        /// <param name="dlist"></param>
        private void FillTradesList(List<FullTradeData> dlist) {
            // 刷新界面
            DispatcherEx.xInovkeLowestPriority(() => {
                // Runs at the lowest dispatcher priority and rebuilds the list from scratch, so
                // each page display replaces all CtlOneTrade rows.
                lboxTrades.Items.Clear();

                foreach (FullTradeData full in dlist) {
                    CtlOneTrade ctrl = new CtlOneTrade(full, _desk);

                    // 更新checkbox
                    ctrl.chkBatch.IsChecked = _checkedTids.Contains(full.Tid);
                    // The Tag carries the trade id that chkBatch_Checked reads back.
                    ctrl.chkBatch.Tag = full.Tid;
                    // Subscribes to Click rather than Checked, so the programmatic IsChecked
                    // changes in cbBatch_Checked do not call back into this handler.
                    ctrl.chkBatch.Click += chkBatch_Checked;

                    lboxTrades.Items.Add(ctrl);
                }
            });
        }

        /// <summary>
        /// Keeps the master checkbox tri-state against the whole category, not just the visible
        /// page. For example, with 3 trades in the category, checking 2 sets it to null (partial),
        /// and checking the third makes the count 3 and sets it to true.
        /// </summary>
        private void chkBatch_Checked(object sender, RoutedEventArgs e) {
            var cb = sender as System.Windows.Controls.CheckBox;

            long tid = (long)cb.Tag;

            if (cb.IsChecked == true) {
                _checkedTids.Add(tid);

                if (_checkedTids.Count == _catalogTrades.Count) {
                    cbBatch.IsChecked = true;
                }
                else {
                    cbBatch.IsChecked = null;
                }

            }
            else {
                _checkedTids.Remove(tid);

                if (_checkedTids.Count == 0) {
                    cbBatch.IsChecked = false;
                }
                else {
                    cbBatch.IsChecked = null;
                }
            }
        }

        /// <summary>
        /// 最终负责把交易信息以界面控件的方式在界面上展示出来
        /// </summary>
        /// <param name="blist"></param>
        /// <param name="callback"></param>
        private async void ShowPageWithCache(string fingerprint, List<BasicTradeData> blist, Action<List<FullTradeData>> callback) {
            // 请求交易地址信息
            string sellerMain = _desk.SellerMainNick;
            // Rebuilds the buyer's main nick from the current desk buyer. It is passed to every
            // FullTradeData built below.
            string buyerMain = EaseTalkClientServerShare.TbNickHelper.GetMainPart(_desk.Buyer);
            // Despite the variable name, this set holds the goods ids (NumIid) from every order of
            // the page's trades.
            HashSet<long> tids = DictTids(blist);
            HashSet<long> iids = AdvanceGoodsInfoManager.CheckExistingOfCache(tids, sellerMain); // 构造待查询的商品ID

            // Starts preloading goods info for the same ids without waiting for it.
            // BuildGoodsInfoDict reads the goods data further down.
            AdvanceGoodsInfoManager.GetGoodsInfoDict(tids, sellerMain, false); //预加载（无需等待）

            Dictionary<long, AdvanceTradeData> adTids = new Dictionary<long, AdvanceTradeData>();
            List<long> otherTids = new List<long>();

            Dictionary<long, List<Top.Api.Domain.TradeRate>> adRates = new Dictionary<long, List<Top.Api.Domain.TradeRate>>();
            List<long> otherRates = new List<long>();

            List<Task> otlist;

            // The goods-info update task is created only when CheckExistingOfCache returned ids.
            // Otherwise the wait list starts empty.
            if (iids.Count > 0) {
                Task tIid = Task.Factory.StartNew(() => AdvanceGoodsInfoManager.UpdateGoodsAdvanceInfo(iids, sellerMain), TaskCreationOptions.LongRunning);
                otlist = new List<Task>() { tIid };
            }
            else {
                otlist = new List<Task>();
            }

            List<Task<AdvanceTradeData>> adtasks = new List<Task<AdvanceTradeData>>();

            List<Task<List<Top.Api.Domain.TradeRate>>> ratetasks = new List<Task<List<Top.Api.Domain.TradeRate>>>();

            foreach (BasicTradeData not in blist) {
                long tid = not.Tid;

                // 此刻可能已经有交易拿到地址信息了
                // 等待请求结果
                AdvanceTradeData temp = AdvanceTradeDataManager.GetExist(tid);

                // Trades already in AdvanceTradeDataManager are used at once. Only the missing
                // ones start a long-running fetch, and those results are collected after the wait.
                if (null == temp) {
                    // 该交易数据还不存在
                    Task<AdvanceTradeData> task = Task.Factory.StartNew(() =>
                                 AdvanceTradeDataManager.GetAdvanceTradeData(sellerMain, _desk.Seller, tid),
                                                 TaskCreationOptions.LongRunning);

                    adtasks.Add(task);
                }
                else {
                    adTids[tid] = temp;
                }

                // 买卖双方都已评价时，查询评价结果
                if (not.BuyerRate && not.SellerRate) {
                    // Rates are looked up only when both sides have rated. A cached list is used
                    // directly, and null starts a fetch task for that trade.
                    List<Top.Api.Domain.TradeRate> list = TradeRateManager.GetByTid(tid);

                    if (null == list) {
                        Task<List<Top.Api.Domain.TradeRate>> task = Task.Factory.StartNew(() =>
                                     TradeRateManager.GetByTid(sellerMain, tid),
                                                     TaskCreationOptions.LongRunning);

                        ratetasks.Add(task);
                    }
                    else {
                        adRates[tid] = list;
                    }
                }
            }

            // All pending work (goods info, trade details, rates) is merged into one list so a
            // single wait covers it.
            otlist.AddRange(adtasks);
            otlist.AddRange(ratetasks);

            // 等待联网请求完成
            if (otlist.Count > 0) {
                // The loading indicator is shown only when at least one network task exists. Fully
                // cached pages render without it.
                grdDownTrade.Visibility = Visibility.Visible;    // 显示正在网络请求
                // Task.WaitAll blocks a pool thread instead of the UI thread. Awaiting that task
                // returns to the UI context, so the indicator can then be collapsed.
                await Task.Factory.StartNew(() => {
                    Task.WaitAll(otlist.ToArray());
                });
                grdDownTrade.Visibility = Visibility.Collapsed;  // 收起正在网络请求
            }


            // 到此为止，adtsks中的交易数据，要么为null，要么已填充完毕
            foreach (Task<AdvanceTradeData> task in adtasks) {
                // Every task has finished by this point, so Result does not block. A null result
                // leaves that trade without address data.
                AdvanceTradeData adataUnit = task.Result;

                if (null != adataUnit) {
                    adTids[adataUnit.Tid] = adataUnit;
                }
            }

            foreach (Task<List<Top.Api.Domain.TradeRate>> tt in ratetasks) {
                List<Top.Api.Domain.TradeRate> result = tt.Result;

                if (!result.xIsNullOrEmpty()) {
                    // The rate task does not carry its trade id, so the id is taken from the first
                    // rate in the result. Empty or null results are skipped, and that trade gets
                    // null rates.
                    adRates[result[0].Tid] = result;    // 以第1条评价的交易ID为键
                }
            }


            // 获取商品信息
            Dictionary<long, GoodsInfo> dictIids = AdvanceGoodsInfoManager.BuildGoodsInfoDict(tids, sellerMain); // 已经全量到达


            // 把交易信息和买家地址信息结合起来
            List<FullTradeData> dlist = new List<FullTradeData>();

            foreach (BasicTradeData b in blist) {
                // Trades with no address or rate data receive null for that part, and the list is
                // still built for them.
                FullTradeData t = new FullTradeData(sellerMain, buyerMain, b,
                           adTids.xTryGetValue(b.Tid, null), // 不同的交易之间无耦合，当订单很多的时候，少量的异常是允许的
                           adRates.xTryGetValue(b.Tid, null),
                           dictIids
                           );
                dlist.Add(t);
            }

            // 判断当前要处理的数据是否已失效，如果是则终止后续逻辑，否则走整理后的展示逻辑
            if (this.CreateCurrentFingerprint() == fingerprint) {
                // If the user changed page, buyer or category while the data was loading, the
                // fingerprint differs and the built list is dropped without touching the UI.
                callback(dlist);
            }
        }

        /// <summary>
        /// 获取订单中的商品ID集合
        /// </summary>
        /// <param name="blist"></param>
        /// <returns></returns>
        private HashSet<long> DictTids(List<BasicTradeData> blist) {
            // Collects the distinct NumIid values across all orders of the given trades.
            // Duplicates across trades collapse into one entry.
            HashSet<long> tids = new HashSet<long>();

            foreach (BasicTradeData x in blist) {
                tids.xAddRange(x.Orders.Select(o => o.NumIid));
            }

            return tids;
        }

        /// <summary>
        /// 自身启动的定时器
        /// 定期检查交易集合是否已经变更
        /// 如果已经变更则重新展示
        /// </summary>
        private void TimerLoop() {
            // The timer callback is marshalled to the UI thread. Reload there is cheap while the
            // buyer is unchanged, because it then skips Fetch.
            DispatcherEx.xInvoke(() => {
                Reload();
                UpdateTradeFetchElapse();
            });
        }

        /// <summary>
        /// 更新订单距离上次拉取的时间
        /// </summary>
        private void UpdateTradeFetchElapse() {
            // 仅
            //  1 在列表展示界面时（不处于空信息的其他界面时），
            //  2 并且“距上次拉取时间”超过一定时长时才提供刷新按钮

            if (this.grdTrades.Visibility == Visibility.Visible) {
                // In the trade list pane, the refresh link appears once the last fetch is more
                // than 10 seconds old. For example, 12 s elapsed shows it and 8 s hides it.
                int elapseSec = this.UpdateElapseInfo(tbkTradeFetchElapse1);

                this.tbkRefreshTrade2.xIsVisible(elapseSec > 10);
            }
            else if (grdNoOrder.Visibility == Visibility.Visible) {
                // The empty-result pane works the same way, with its own elapsed-time text and
                // refresh link.
                int elapseSec = this.UpdateElapseInfo(tbkTradeFetchElapse2);

                this.tbkRefreshTrade.xIsVisible(elapseSec > 10);
            }
        }

        /// <summary>
        /// 更新信息并返回达到刷新条极限时间计数
        /// </summary>
        /// <param name="tbk"></param>
        /// <returns></returns>
        private int UpdateElapseInfo(TextBlock tbk, string desc = "") {
            // Returns -1 while the TextBlock's Tag is unset (no fetch has finished yet), so the
            // callers keep the refresh link hidden.
            int elapseSec = -1;

            if (tbk.Tag != null) {
                // Fetch stores the download time in Tag, so Tag is expected to be a DateTime here.
                DateTime downtime = (DateTime)tbk.Tag;

                elapseSec = (int)(BatTime.Now - downtime).TotalSeconds;

                string content = BatTime.xGetBatTimeElapseDesc(downtime) + "前";

                if (!string.IsNullOrEmpty(desc))
                    content = content + desc;

                tbk.Text = content;
            }

            return elapseSec;
        }

        /// <summary>
        /// buyer变化触发式
        /// 主动调用重新展示数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _desk_EvBuyerChanged(object sender, BuyerChangedEventArgs e) {
            // The buyer-change event is routed through the dispatcher before Reload touches any
            // controls.
            DispatcherEx.xInvoke(() => {
                Reload();
            });
        }

        /// <summary>
        /// 步骤
        /// 1 修改分组
        /// 2 修改分页
        /// </summary>
        public void Reload(bool keepSelectCatlog = false, long tid = -1, bool force = false) {
            // With force true, the minimized, tab-selected and desk-validity checks are all
            // bypassed.
            if (!force && (_desk.IsRootMinimized || !IsTabSelected || !_desk.IsDeskValid(true))) // 界面不可见时不获取（强制刷新除外）
                return;


            // buyer为空时，直接返回；不为空时，测试买家的改变，如有变化，则重新加载
            if (string.IsNullOrEmpty(_desk.Buyer)) {
                // Only the no-buyer tip is toggled here. The data panes underneath keep whatever
                // state they last had.
                grdTipNoBuyer.Visibility = Visibility.Visible;  // 展示 “没有选中买家的提示内容界面”
            }
            else {
                grdTipNoBuyer.Visibility = Visibility.Collapsed;   // 收起 “没有选中买家的提示内容界面”

                // 如果卖家的session key异常
                if (!TopKeyManager.CheckKey(_desk.SellerMainNick)) {
                    // When the seller's TOP key fails the check, the SSK tip is shown and no fetch
                    // happens. lkSetSsk_Click offers the way back.
                    grdTipNoSsk.Visibility = Visibility.Visible; // 提示用户，没有绑定Top账号，只提供跳转设置按钮
                }
                else {
                    grdTipNoSsk.Visibility = Visibility.Collapsed;  // 复位 “提示SSK”界面

                    // 卖家认证没有问题
                    if (this._desk.Buyer != this._preBuyer) {
                        // 保存买家昵称
                        _preBuyer = _desk.Buyer;

                        // Fetch runs only on a buyer change, so repeated timer ticks do nothing
                        // until _preBuyer is cleared (as ForceReload and the refresh link do).
                        Fetch(_desk.Buyer, keepSelectCatlog, tid);
                    }
                }
            }
        }

        /// <summary>
        /// 清除当前买家标记并强制重新加载
        /// </summary>
        internal void ForceReload(long tid = -1) {
            // Clearing _preBuyer makes Reload treat the current buyer as new.
            // keepSelectCatlog=true then tries to keep the category and page, or jump to tid.
            _preBuyer = null;
            Reload(true, tid, true);
        }

        /// <summary>
        /// 获取买家的交易数据，并按结果切换展示区域
        /// </summary>
        private void Fetch(string buyer, bool keepSelectCatlog = false, long tid = -1) {
            string buyerMain = EaseTalkClientServerShare.TbNickHelper.GetMainPart(buyer);

            // Loads asynchronously and hands the result to the lambda, which is re-dispatched to
            // the UI thread before any controls are touched.
            BasicTradeDataManager.DataLoadAsync(_desk.SellerMainNick, buyerMain, bbtd => {
                DispatcherEx.xInovkeLowestPriority(() => {
                    // A null result means loading failed. An empty trade list shows the no-order
                    // pane. Only a non-empty list continues into category and page setup.
                    if (bbtd == null) {
                        SwitchDataArea(grdFail);
                    }
                    else if (bbtd.AllTrades.xIsNullOrEmpty()) {
                        SwitchDataArea(grdNoOrder);
                        // Tag holds the download time for UpdateElapseInfo. Text is cleared until
                        // the next timer tick fills it in.
                        tbkTradeFetchElapse2.Tag = bbtd.DownTime;
                        tbkTradeFetchElapse2.Text = "";
                    }
                    else {
                        SwitchDataArea(grdTrades);
                        tbkTradeFetchElapse1.Tag = bbtd.DownTime;
                        tbkTradeFetchElapse1.Text = "";
                        FetchNo(bbtd, keepSelectCatlog, tid);
                    }
                });
            }, grdWaiting, -1);
        }

        /// <summary>
        /// 切换数据区域（仅限 grdNoBuyer 区域外的）
        /// </summary>
        private void SwitchDataArea(Grid toBeVisible) {
            // Exactly one of the four panes ends up visible, including the SSK tip. The no-buyer
            // tip is managed separately in Reload.
            grdTrades.xIsVisible(toBeVisible == grdTrades);
            grdFail.xIsVisible(toBeVisible == grdFail);
            grdNoOrder.xIsVisible(toBeVisible == grdNoOrder);
            grdTipNoSsk.xIsVisible(toBeVisible == grdTipNoSsk);
        }

        /// <summary>
        /// Resets the page and tid targets on every fetch, so only this call's keepSelectCatlog and
        /// tid decide where Redivid lands. Every path ends in a category link click.
        /// </summary>
        private void FetchNo(BuyerBasicTradeData bbtd, bool keepSelectCatlog = false, long tid = -1) {
            _basicTradeData = bbtd;

            // 默认选中的交易分组按钮
            Hyperlink hylink = ShowCatelig();

            _defaultPageNo = -1;

            _pageContainsTid = -1;

            if (keepSelectCatlog) {
                // 尝试确定完整的：分组按钮+页码
                TextBlock tbk = _selectedCatalogHyperLink.xFindAncestor<TextBlock>();

                if (tbk != null && tbk.Visibility == Visibility.Visible) {
                    // Keeps the previous page number. Redivid clamps it, so if the user was on
                    // page 3 and the category now has 2 pages, page 2 is shown.
                    _defaultPageNo = pager.PageNo;
                    _selectedCatalogHyperLink.xPerformClick();
                }
                else if (tid > 0 && _basicTradeData != null && !_basicTradeData.AllTrades.xIsNullOrEmpty()) {
                    // 定位分组按钮
                    BasicTradeData tadetd = _basicTradeData.AllTrades.Find(t => t.Tid == tid);
                    Hyperlink tidThisHylink = null;

                    if (tadetd != null) {
                        // Maps the trade's status to the same four categories used by ShowCatelig.
                        // Any status other than the three listed goes to "other".
                        switch (tadetd.StatusEnum) {
                            case TradeStatus.WaitBuyerPay:
                                tidThisHylink = lkUnPay;
                                break;
                            case TradeStatus.WaitSellerSendGoods:
                                tidThisHylink = lkUnSend;
                                break;
                            case TradeStatus.WaitBuyerConfirmGoods:
                                tidThisHylink = lkUnReceive;
                                break;
                            default:
                                tidThisHylink = lkOther;
                                break;
                        }
                    }

                    // 确定页码
                    tbk = tidThisHylink.xFindAncestor<TextBlock>();

                    if (tbk != null && tbk.Visibility == Visibility.Visible) {
                        // Redivid looks for this tid in each chunk and opens the page that
                        // contains it.
                        _pageContainsTid = tid;
                        tidThisHylink.xPerformClick();
                    }
                    else {
                        // 没有相关按钮可点击
                        hylink.xPerformClick();
                    }
                }
                else {
                    hylink.xPerformClick();
                }
            }
            else {
                hylink.xPerformClick();
            }
        }

        /// <summary>
        /// 根据交易分组，显示出不同的按钮，并且返回首选的，分组按钮
        /// </summary>
        private Hyperlink ShowCatelig() {
            // Shows each category's count only when it is non-empty. The first non-empty one, in
            // the order unpaid, unsent, shipped, other, becomes the default link and gets a 2 px
            // left margin. Later visible ones get 10 px. The result is null if all four lists are
            // empty.
            Hyperlink hylink = null;

            if (_basicTradeData.UnPayTrades.Count > 0) {
                if (hylink == null) {
                    hylink = lkUnPay;
                }

                tbkUnPay.Visibility = Visibility.Visible;
                runUnPay.Text = _basicTradeData.UnPayTrades.Count.ToString();
            }
            else {
                tbkUnPay.Visibility = Visibility.Collapsed;
            }

            if (_basicTradeData.UnSendTrades.Count > 0) {
                if (hylink == null) {
                    hylink = lkUnSend;
                    tbkUnSend.Margin = new Thickness(2, 0, 0, 0);
                }
                else {
                    tbkUnSend.Margin = new Thickness(10, 0, 0, 0);
                }

                tbkUnSend.Visibility = Visibility.Visible;
                runUnSend.Text = _basicTradeData.UnSendTrades.Count.ToString();
            }
            else {
                tbkUnSend.Visibility = Visibility.Collapsed;
            }

            if (_basicTradeData.UnReceiveTrades.Count > 0) {
                if (hylink == null) {
                    hylink = lkUnReceive;
                    tbkUnReceive.Margin = new Thickness(2, 0, 0, 0);
                }
                else {
                    tbkUnReceive.Margin = new Thickness(10, 0, 0, 0);
                }

                tbkUnReceive.Visibility = Visibility.Visible;
                runUnReceive.Text = _basicTradeData.UnReceiveTrades.Count.ToString();
            }
            else {
                tbkUnReceive.Visibility = Visibility.Collapsed;
            }

            if (_basicTradeData.OtherTrades.Count > 0) {
                if (hylink == null) {
                    hylink = lkOther;
                    tbkOther.Margin = new Thickness(2, 0, 0, 0);
                }
                else {
                    tbkOther.Margin = new Thickness(10, 0, 0, 0);
                }

                tbkOther.Visibility = Visibility.Visible;
                runOther.Text = _basicTradeData.OtherTrades.Count.ToString();

            }
            else {
                tbkOther.Visibility = Visibility.Collapsed;
            }

            return hylink;
        }




        /// <summary>
        /// 待付款分类按钮
        /// </summary>
        private void lkUnPay_Click(object sender, RoutedEventArgs e) {
            // Only the unpaid category refreshes the address mismatch tip before paging.
            ActiveSelectedCatalogHyperLink(sender);
            UpdateAddrDiffTip();
            Redivid(_basicTradeData.UnPayTrades);
        }

        /// <summary>
        /// 多笔待发货订单的收货地址不一致时显示提示
        /// </summary>
        private void UpdateAddrDiffTip() {
            // Considers only awaiting-shipment trades, and only when there are at least two.
            // Trades without cached address data are skipped. The tip appears when two or more
            // distinct addresses remain, for example two cached trades going to different places.
            HashSet<string> addrs = new HashSet<string>();

            if (_basicTradeData.UnSendTrades.Count > 1) {
                foreach (BasicTradeData t in _basicTradeData.UnSendTrades) {
                    AdvanceTradeData ad = AdvanceTradeDataManager.GetExist(t.Tid);

                    if (ad != null) {
                        addrs.Add(ad.Reciever.PureAddr);
                    }
                }
            }

            tbkAddrDiff.xIsVisible(addrs.Count > 1);
        }



        /// <summary>
        /// 更改订单跟踪分类按钮的高亮显示
        /// </summary>
        /// <param name="sender"></param>
        private void ActiveSelectedCatalogHyperLink(object sender) {
            // Records the clicked link for FetchNo's keep-category path, restyles all four links,
            // and clears the master checkbox because Redivid starts a fresh checked set.
            _selectedCatalogHyperLink = sender as Hyperlink;

            ActiveSelectedCatalogHyperLink(lkUnPay, sender == lkUnPay);
            ActiveSelectedCatalogHyperLink(lkUnSend, sender == lkUnSend);
            ActiveSelectedCatalogHyperLink(lkUnReceive, sender == lkUnReceive);
            ActiveSelectedCatalogHyperLink(lkOther, sender == lkOther);

            // Batch free postage is only offered in the unpaid category. CanSetFreePost also
            // checks the status of each trade.
            tbkFreePostBatch.xIsVisible(sender == lkUnPay); // 待支付分类下才允许批量免邮

            cbBatch.IsChecked = false;
        }

        /// <summary>
        /// 激活某个具体的交易分类按钮
        /// </summary>
        /// <param name="link"></param>
        /// <param name="selected"></param>
        private void ActiveSelectedCatalogHyperLink(Hyperlink link, bool selected) {
            if (selected) {
                // _highlightLink feeds CreateCurrentFingerprint, so changing the category makes
                // any in-flight page load stale.
                _highlightLink = link;
                link.Foreground = Brushes.White;
                link.FontWeight = FontWeights.Bold;
            }
            else {
                link.Foreground = Brushes.Cyan;
                link.FontWeight = FontWeights.Normal;
            }
        }

        private void lkUnSend_Click(object sender, RoutedEventArgs e) {
            ActiveSelectedCatalogHyperLink(sender);
            Redivid(_basicTradeData.UnSendTrades);
        }

        private void lkUnReceive_Click(object sender, RoutedEventArgs e) {
            ActiveSelectedCatalogHyperLink(sender);
            Redivid(_basicTradeData.UnReceiveTrades);
        }

        private void lkOther_Click(object sender, RoutedEventArgs e) {
            ActiveSelectedCatalogHyperLink(sender);
            Redivid(_basicTradeData.OtherTrades);
        }

        /// <summary>
        /// 当前分类下的所有交易
        /// 重新分页展示
        /// </summary>
        /// <param name="blist"></param>
        private void Redivid(List<BasicTradeData> blist) {
            // A new category always starts with nothing checked and a fresh page list.
            _checkedTids = new HashSet<long>();
            _pagerTrades = new List<List<BasicTradeData>>(); // 重置所有分页
            _catalogTrades = blist;

            int pageNo = 1;
            int i = 0;
            // CalcChunkVolume always consumes at least one trade, so this loop advances and ends.
            while (i < blist.Count) {
                List<BasicTradeData> chunk = CalcChunkVolume(blist, ref i);
                _pagerTrades.Add(chunk);

                // If several chunks matched, the last one wins, but a trade id appears in only one
                // chunk.
                if (_pageContainsTid > 0 && chunk.FindIndex(a => a.Tid == _pageContainsTid) >= 0) {
                    pageNo = _pagerTrades.Count;
                }
            }

            // A page kept from the previous view overrides the page that contains the located tid.
            // The bounds below then clamp it into the range of existing pages.
            if (_defaultPageNo > 0)
                pageNo = _defaultPageNo;

            if (pageNo < 1)
                pageNo = 1;

            if (pageNo > _pagerTrades.Count)
                pageNo = _pagerTrades.Count;

            // pager.Init is the step that leads to ShowPage, so the list is only filled after the
            // page structure is in place.
            pager.Init(_pagerTrades.Count, true, pageNo); // 分页 // 将会触发首次的页码按钮的自动点击动作，相应地自动刷新界面
        }

        /// <summary>
        /// 根据参照点list[index]计算出下一页命中的条目
        /// </summary>
        /// <param name="list"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private List<BasicTradeData> CalcChunkVolume(List<BasicTradeData> list, ref int index) {
            // Each trade costs its order count plus 0.5 rows, and trades are added while the total
            // is below 6, so a page can exceed 6. For example, trades with 2 and 3 orders cost 2.5
            // + 3.5 = 6.0 and fill a page. A 5-order trade (5.5) is followed by a 1-order trade
            // (1.5), giving 7.0 on that page.
            List<BasicTradeData> next = new List<BasicTradeData>();
            double rowcnt = 0;
            while (index < list.Count && rowcnt < SectionsPerPage) {
                rowcnt += list[index].Orders.Count + 0.5; // 0.5 考虑到标题行

                next.Add(list[index]);
                index++;
            }

            return next;
        }

        /// <summary>
        /// 计算勾选订单的合并重量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void tbkWeightBatch_Click(object sender, RoutedEventArgs e) {
            // The weight is computed on a long-running task so the UI stays responsive, and the
            // message box appears after it returns.
            if (_checkedTids.xIsNullOrEmpty()) {
                MsgBox.Show("请至少添加一条订单");
                return;
            }

            string weight = await Task.Factory.StartNew(() => CalcMergedWeight(), TaskCreationOptions.LongRunning);

            MsgBox.Show(weight, "合并订单总重量");
        }

        private async void lkFreePostBatch_Click(object sender, RoutedEventArgs e) {
            // The button is disabled during the batch call and re-enabled on the empty-selection
            // path, on success, and after a logged exception.
            this.tbkFreePostBatch.IsEnabled = false;

            try {
                if (_checkedTids.xIsNullOrEmpty()) {
                    MsgBox.Show("请至少添加一条订单");
                    this.tbkFreePostBatch.IsEnabled = true;
                    return;
                }

                // Filters the whole category rather than the visible page, keeping only checked
                // unpaid trades with postage of at least 0.01.
                var list = this._catalogTrades.Where(CanSetFreePost).Select(t => t.Tid).ToList();

                if (list.xCount() > 0) {
                    await Task.Factory.StartNew(() => TradePostageUpdate.ExecZeroPostageBatch(this._desk.SellerMainNick, list));

                    // Clicking the refresh link removes the cached trades and reloads, so the
                    // changed postage appears in the list.
                    this.lkRefreshTrade2.xPerformClick(); // 触发交易列表展示页面重新从数据库加载
                }

                this.tbkFreePostBatch.IsEnabled = true;
            }
            catch (Exception ex) {
                ErenLib.Log.Exception(ex);
                this.tbkFreePostBatch.IsEnabled = true;
            }
        }

        /// <summary>
        /// 可以设置免邮费
        /// 已勾选、待付款且邮费必须大于0
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        bool CanSetFreePost(BasicTradeData x) {
            // The 0.01 threshold treats any postage below one cent as already free.
            return _checkedTids.Contains(x.Tid) && x.StatusEnum == TradeStatus.WaitBuyerPay && x.PostFeeNum >= 0.01;
        }

        /// <summary>
        /// 计算合并订单总重量
        /// </summary>
        /// <returns></returns>
        string CalcMergedWeight() {
            // Passes all of the buyer's basic data plus the checked ids. The calculator is
            // expected to pick out the checked trades.
            return MultiTradeWeightCaculator.CalcMergedWeight(this._basicTradeData, this._checkedTids, this._desk.SellerMainNick, true);
        }

        private void cbBatch_Checked(object sender, RoutedEventArgs e) {
            System.Windows.Controls.CheckBox cb = sender as System.Windows.Controls.CheckBox;

            bool isChecked = cb.IsChecked == true;

            // Only the rows on the current page exist as controls, but the checked set below
            // covers every trade in the category. Setting IsChecked in code does not raise the
            // rows' Click handlers.
            ForEachTrade(x => x.chkBatch.IsChecked = isChecked);


            if (isChecked) {
                // Checking the master box selects every trade in the category, including those on
                // other pages.
                _checkedTids = HashSetEx.Create(_catalogTrades.Select(x => x.Tid));
            }
            else {
                _checkedTids = new HashSet<long>();
            }
        }

        /// <summary>
        /// 保存订单列表信息区域的大小
        /// </summary>
        private void splitter_DragCompleted(object sender, DragCompletedEventArgs e) {
            // Saves the row heights after each splitter drag. LocalParams stores their numeric
            // values, which are read back as star proportions when the panel is shown again.
            LocalParams.Row1Height = this.rd1.Height;
            LocalParams.Row2Height = this.rd2.Height;
        }

        /// <summary>
        /// 触发遍历
        /// </summary>
        /// <param name="action"></param>
        void ForEachTrade(Action<CtlOneTrade> action) {
            // The cast assumes every list item is a CtlOneTrade, as added by FillTradesList.
            foreach (CtlOneTrade x in this.lboxTrades.Items) {
                action(x);
            }
        }

        /// <summary>
        /// 批量修改备注
        /// </summary>
        private void MultiMemo_Click(object sender, RoutedEventArgs e) {
            // Builds one MemoEntity per checked trade. Trades without cached advance data start
            // with an empty memo.
            if (_checkedTids.xIsNullOrEmpty()) {
                MsgBox.Show("请至少添加一条订单");
            }
            else {
                // 查询交易旗帜备注
                List<MemoEntity> ml = new List<MemoEntity>();

                string sellerMainNick = _desk.SellerMainNick;

                foreach (long tid in _checkedTids) {
                    AdvanceTradeData tadata = AdvanceTradeDataManager.GetExist(tid);

                    MemoEntity memo = null;

                    if (null == tadata) {
                        memo = new MemoEntity(sellerMainNick, "", -1, tid);  // 没有缓存就显示为空
                    }
                    else {
                        memo = new MemoEntity(sellerMainNick, tadata.SellerMemo, -1, tid);
                    }

                    ml.Add(memo);
                }
                WndTradeMemo.Edit(ml, _desk.Seller, _desk.BuyerMainNick, RightPanelInst); // 可能会导致提醒窗口中的红旗显示不同步，暂时忽略
            }
        }

        /// <summary>
        /// 设置TOP Session Key
        /// </summary>
        private void lkSetSsk_Click(object sender, RoutedEventArgs e) {
            string sellerMain = _desk.SellerMainNick;

            // With a valid key, the panel simply reloads. Otherwise the input wizard opens, and
            // its callback reloads whatever the ok value is.
            if (TopKeyManager.CheckKey(sellerMain)) {
                this.Reload();
            }
            else {
                TopKeyManager.ShowSskInputWizard(sellerMain, ok => this.Reload());
            }
        }

        /// <summary>
        /// 刷新交易列表
        /// </summary>
        private void Hyperlink_RefreshTrade_Click(object sVoid, RoutedEventArgs eVoid) {
            // Disables the clicked link while it works and always re-enables it at the end,
            // including after a logged exception.
            Hyperlink sender = sVoid as Hyperlink;

            sender.IsEnabled = false;
            try {
                string buyer = _desk.BuyerMainNick;
                if (!string.IsNullOrEmpty(buyer)) {
                    // Cached data is removed only after the key check passes, so an invalid key
                    // leaves the current list in place.
                    if (TopKeyManager.CheckKey(_desk.SellerMainNick, true)) // 确认sessionkey合法后才再清除原先的数据从而触发以后的获取。。
                    {
                        // 批量删除数据库中的数据
                        var tids = BasicTradeDataManager.TryRemove(_desk.SellerMainNick, buyer);
                        // Drops the advance (address) data for the trade ids removed above, so the
                        // next page load fetches it again.
                        AdvanceTradeDataManager.RemoveDirty(tids);

                        // 以下设置可以立刻触发界面重新从数据库读取交易数据并且展示（如果服务器端没有交易数据，则不会重新调用服务器）
                        this._preBuyer = null;
                        // Because _preBuyer was cleared, this Reload runs Fetch for the same
                        // buyer. It is not forced, so it still does nothing while the tab is
                        // hidden.
                        this.Reload();
                    }
                }
            }
            catch (Exception ex) {
                ErenLib.Log.Exception(ex);
            }

            sender.IsEnabled = true;
        }
    }
}
