/*
 * Shows a list of goods split into pages and raises EvGoodsSelected with the chosen item's
 * GoodsInfo, or null when the selection is cleared. UpdateGoodsInfo stores the list and sizes the
 * pager from GoodsPerPage. It then either shows page 1 directly or leaves the choice of page to
 * the pager's page-number event. ShowPage(int) cuts out that page's slice and hands it, with the
 * ShowPage method, to the weight and advanced-data managers. The List overload of ShowPage
 * rebuilds the list box. SetDesk must come before UpdateGoodsInfo, which asserts a desk is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.Common;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Wpf.Extensions;
using ErenLib.Wpf.Controls;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
	/// <summary>
	/// CtlGoodsList.xaml 的交互逻辑
	/// </summary>
	public partial class CtlGoodsList : UserControl
	{
		#region ---------------------- 字段 ----------------------
		/// <summary>
		/// 是否只用一个商品
		/// </summary>
		private bool _isForOneGoods = false;

		#endregion

		#region ------------------ 构造函数和析构 ------------------
		/// <summary>
		/// 构造函数
		/// </summary>
		public CtlGoodsList()
		{
			InitializeComponent();
			pager.EvPageNumberChanged += new EventHandler<PageChangedEventArgs>(pager_EvPageNumberChanged);
			this.lstGoods.SelectionChanged += new SelectionChangedEventHandler(lst_SelectionChanged);
			ListBoxEx.xSetItemStrech(this.lstGoods);
		}

		#endregion

		#region -------------------------- 方法 --------------------------

		/// <summary>
		/// 设置是否展示单个商品
		/// </summary>
		/// <param name="a"></param>
		public void SetForOneGoods(bool a)
		{
			// Returning early when nothing changed avoids touching the pager area's visibility
			// again.
			if(_isForOneGoods == a){
				return;
			}

			_isForOneGoods = a;
			if(a){
				grdPage.Visibility = Visibility.Collapsed;
			}else{
				grdPage.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Returns 0 when the list is empty, and also before layout has given the first item a
		/// height.
		/// </summary>
		public double GetOneGoodsHeight()
		{
			double h = 0;
			if (lstGoods.Items.Count > 0) {
				CtlOneGoods go = lstGoods.Items[0] as CtlOneGoods;
				h = go.ActualHeight;
			}
			return h;
		}

		private void lst_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			CtlOneGoods c = lstGoods.SelectedItem as CtlOneGoods;
			// The item control itself is the sender, and SelectedGoods is null when the selection
			// is cleared, for example by Items.Clear in ShowPage.
			if (EvGoodsSelected != null) EvGoodsSelected(c, new GoodsSelectedEventArgs { SelectedGoods = c == null ? null : c.GoodsInfo });
		}

		#region public event EventHandler<GoodsSelectedEventArgs> EvGoodsSelected;
		/// <summary>
		/// 选择了商品时,触发的事件.
		/// </summary>
		public event EventHandler<GoodsSelectedEventArgs> EvGoodsSelected;
		#endregion

		void pager_EvPageNumberChanged(object sender, PageChangedEventArgs e)
		{
			ShowPage(e.NewPageNo);
		}

		/// <summary>
		/// 显示指定某页的商品
		/// </summary>
		/// <param name="page"></param>
		private void ShowPage(int page)
		{
			// Page numbers are 1-based: with 5 per page, page 2 takes items 5 to 9.
			Util.Assert(page > 0);
			
			// 当前页的商品
			var showGoodsList = _gilist.Skip((page - 1) * GoodsPerPage).Take(GoodsPerPage).ToList();
			GoodsWeightDownMgr.DownWeightForGoodsList(showGoodsList, _gilist.Skip(page * GoodsPerPage), _desk.SellerMainNick);
			
			// 需要高级数据的商品列表
			int nextNotAdvGoodsIndex = page * GoodsPerPage;
			int nextNotAdvGoodsCount = _gilist.Count - nextNotAdvGoodsIndex;
			var nextNotAdvGoods = nextNotAdvGoodsCount > 0 ? HashSetEx.Create(_gilist.Skip(nextNotAdvGoodsIndex).Take(nextNotAdvGoodsCount).Select(x => x.NumIid)) : null;
			// 加载和显示
			AdvanceGoodsInfoManager.TryGetAdvanceGoodsInfoList(_desk.SellerMainNick, showGoodsList, ShowPage, nextNotAdvGoods, false, grdLoading);
		}

		/// <summary>
		/// Blocks re-entry while the items are rebuilt, and a call arriving meanwhile is dropped
		/// rather than queued. The flag is reset after the catch, so an exception does not leave it
		/// set.
		/// </summary>
		bool _isShowingPage = false;
		/// <summary>
		/// 显示指定的商品列表
		/// </summary>
		/// <param name="gilist"></param>
		private void ShowPage(List<GoodsInfo> gilist)
		{
			if (!_isShowingPage) {
				_isShowingPage = true;
				try {
					this.lstGoods.Items.Clear();
					foreach (var gi in gilist) {
						var co = new CtlOneGoods(gi, _desk);
						co.HorizontalAlignment = HorizontalAlignment.Stretch;
						this.lstGoods.Items.Add(co);
					}

					// A pending index from SelectGoods is used once and then reset; otherwise the
					// first item is selected.
					int selectIndex = 0;
					if (_selectIndex >= 0) {
						selectIndex = _selectIndex;
						_selectIndex = -1;
					}
					SelectIndex(selectIndex);
				} catch (Exception ex) {
					Log.Exception(ex);
				}
				_isShowingPage = false;
			}
		}

		private void SelectIndex(int a)
		{
			// An index outside the current items is ignored.
			if (a >= 0 && lstGoods.Items.Count > a) lstGoods.SelectedIndex = a;
		}

		#endregion

		#region -------------------------- 属性 --------------------------

		/// <summary>
		/// 所属的聊天桌
		/// </summary>
		public void SetDesk(EaseTalk.FenraTro.ChatDeskNs.ChatDesk a)
		{
			this._desk = a;
		}

		private CtlGoods ParentCtl
		{
			get
			{
				if (_parentCtl == null) {
					// The ancestor lookup is cached once found; while none is found, it is
					// searched again on each access.
					_parentCtl = this.xFindAncestor<CtlGoods>();
				}
				return _parentCtl;
			}
		}
		private CtlGoods _parentCtl;

		/// <summary>
		/// 每页最多显示多少比商品
		/// </summary>
		public int GoodsPerPage
		{
			get
			{
				// Computed lazily from the list height when not yet set.
				if(_goodsPerPage <= 0) {
					CalcGoodsPerPage();
				}
				return _goodsPerPage;
			}
			set
			{
				// The value is clamped to 3..20 before reloading, so a measured height of 150
				// gives floor(150/70)=2 and then 3. The reload runs UpdateGoodsInfo, which asserts
				// a desk.
				if(value != _goodsPerPage) {
					_goodsPerPage = value;
					if (_goodsPerPage < 3)
						_goodsPerPage = 3;
					if (_goodsPerPage > 20)
						_goodsPerPage = 20;
					UpdateGoodsInfo(_gilist);
				}
			}
		}
		private int _goodsPerPage = -1;

		private void CalcGoodsPerPage()
		{
			GoodsPerPage = (int)Math.Floor(lstGoods.ActualHeight / 70);
			if (GoodsPerPage < 1) {
				GoodsPerPage = 1;
			}
		}

		/// <summary>
		/// 更新商品信息
		/// </summary>
		/// <param name="gilist">一定不能是null</param>
		public void UpdateGoodsInfo(List<GoodsInfoBasic> gilist)
		{
			Util.Assert(_desk != null);
			
			// A null list, or one whose first entry is null, is treated as empty.
			if(gilist == null || (gilist.Count > 0 && gilist[0] == null)) gilist = new List<GoodsInfoBasic>();
			if(ParentCtl != null)ParentCtl.ShowOrHideCtlKnowledges(gilist.Count != 0);

			this._gilist = gilist;

			// With 12 goods and 5 per page this is ceil(2.4)=3 pages. Reading GoodsPerPage here
			// can compute it first, which reloads the just-stored list through the setter.
			int pageCount = (int)Math.Ceiling(gilist.Count * 1.0 / GoodsPerPage);
			if(pageCount < 2){
                this.pager.Visibility = Visibility.Collapsed;
                ShowPage(1);
			}else{
                this.pager.Visibility = Visibility.Visible;
                this.pager.Init(pageCount);
			}
			tblkGoodsCount.Text = string.Format("(共{0}件)", gilist.Count);
		}

		/// <summary>
		/// 选中指定数字Id的商品对象
		/// </summary>
		/// <param name="numIid"></param>
		public void SelectGoods(long numIid)
		{
			var i = _gilist.FindIndex(x => x.NumIid == numIid);
			if(i >= 0) {
				// With 5 per page, index 7 maps to page 2 and position 2. When another page is
				// showing, the position is kept in _selectIndex until that page is rebuilt.
				int p = i /_goodsPerPage + 1;
				i = i - (p-1) * _goodsPerPage;
				if(pager.PageNo == p) {
					SelectIndex(i);
				} else {
					_selectIndex = i;
					this.pager.PageNo = p;
				}
			}
		}

		#endregion

		#region ------------- 控件事件处理和发出的事件 -------------
		private void Sel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Sizes are skipped in the designer and before loading, when ActualHeight carries no
			// meaning.
			if(!DesignerProperties.GetIsInDesignMode(this) && this.IsLoaded) {
				CalcGoodsPerPage();
			}
		}

		private void Button_RefreshGoodsInfo_Click(object sender, RoutedEventArgs e)
		{
			try {
				if (_desk != null) {
					// The refresh goes through the assist window of the desk's seller, and any
					// error is shown and logged.
					var wa = WndAssist.GetBySeller(_desk.Seller);
					if (wa != null) {
						wa.ctlBottomPanel.xbtnSearchGoods.DownloadAllGoods(false);
					}
				}
			} catch (Exception ex) {
				MsgBox.Show(ex.Message);
				Log.Exception(ex);
			}
		}
		#endregion

		#region -------------------------- 字段 --------------------------

		List<GoodsInfoBasic> _gilist;
		/// <summary>
		/// -1 means no pending selection.
		/// </summary>
		int _selectIndex = -1;
		/// <summary>
		/// 绑定的聊天桌
		/// </summary>
		private EaseTalk.FenraTro.ChatDeskNs.ChatDesk _desk;
		#endregion
	}
}
