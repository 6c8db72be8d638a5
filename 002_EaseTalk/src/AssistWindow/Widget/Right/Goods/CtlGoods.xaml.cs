/*
 * A WPF control that splits its area into grid rows holding a goods list, a list of knowledge
 * search results and a knowledge view, and switches between a goods layout and a knowledge layout
 * depending on which kind of search result arrived last. Setup is deferred: the Loaded handler
 * runs InitUi only while the enclosing TabItem is selected, and InitUi connects the search control
 * to the two result callbacks once. Selecting a goods item shows its knowledge, and selecting a
 * knowledge entry loads its goods into the list. Row heights are read from and saved to persistent
 * parameters as star values, and a tip panel is shown while no key is found for the seller's main
 * nick.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.TopApi;
using EaseTalkClientServerShare.Entity;
using ErenLib.Db.Sqlite;
using System.Windows.Media;
using ErenLib.Wpf.Extensions;
using Drawing = System.Drawing;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
	/// <summary>
	/// 讲解话术 的用户控件
	/// </summary>
	public partial class CtlGoods : UserControl
	{
		private const bool ShowNoSskTip = true;
		#region field

		private readonly ChatDesk _desk;
		private readonly RightPanel _rightPanel;

		private bool _isUiInited;
		/// <summary>
		/// Null until the first result arrives, so the first call to ShowKnowledgeOrGoodsList
		/// always applies a layout; true after goods results, false after knowledge results.
		/// </summary>
		private bool? _isSearchGoods;

		#endregion

		#region 本地化属性

		/// <summary>
		/// 本地化的参数集
		/// </summary>
		private static class LocalParams
		{
			private const string L1Row1HeightParamName = "ctlGoodsLeft1Row1Height2";
			private const string L1Row2HeightParamName = "ctlGoodsLeft1Row2Height2";
			private const string Row1HeightParamName = "ctlGoodsRow1Height";
			private const string Row2HeightParamName = "ctlGoodsRow2Height";
			private const string Row3HeightParamName = "ctlGoodsRow3Height";

			/// <summary>
			/// Each getter reads a stored double with a default and wraps it as a star length, and
			/// each setter stores only value.Value, so the unit is dropped and always reloads as
			/// star; with the defaults 1 and 2 the first left row gets one third of the shared
			/// height.
			/// </summary>
			public static GridLength L1Row1Height
			{
				get
				{
					double p = PersistentParams.GetParam(L1Row1HeightParamName, 1.0);
					return new GridLength(p, GridUnitType.Star);
				}
				set { PersistentParams.TrySaveParam(L1Row1HeightParamName, value.Value); }
			}
			public static GridLength L1Row2Height
			{
				get
				{
					double p = PersistentParams.GetParam(L1Row2HeightParamName, 2.0);
					return new GridLength(p, GridUnitType.Star);
				}
				set { PersistentParams.TrySaveParam(L1Row2HeightParamName, value.Value); }
			}

			public static GridLength Row1Height
			{
				get
				{
					double p = PersistentParams.GetParam(Row1HeightParamName, 1.0);
					return new GridLength(p, GridUnitType.Star);
				}
				set { PersistentParams.TrySaveParam(Row1HeightParamName, value.Value); }
			}
			public static GridLength Row2Height
			{
				get
				{
					double p = PersistentParams.GetParam(Row2HeightParamName, 1.0);
					return new GridLength(p, GridUnitType.Star);
				}
				set { PersistentParams.TrySaveParam(Row2HeightParamName, value.Value); }
			}
			public static GridLength Row3Height
			{
				get
				{
					double p = PersistentParams.GetParam(Row3HeightParamName, 5.0);
					return new GridLength(p, GridUnitType.Star);
				}
				set { PersistentParams.TrySaveParam(Row3HeightParamName, value.Value); }
			}
		}
		#endregion


		public CtlGoods(ChatDesk d, RightPanel rightPanel)
		{
			InitializeComponent();
			_desk = d;
			_rightPanel = rightPanel;

			ctlGoodsList.EvGoodsSelected += OnCtlGoodsListGoodsSelected;
			ctlKnowledgeSearchResult.EvKnowledgeSelected += OnKnowledgeSelected;

			rd1.Height = LocalParams.Row1Height;
			rd2.Height = LocalParams.Row2Height;
			// The tip visibility is rechecked on every Loaded, while the _isUiInited guard keeps
			// initialization from running twice.
			Loaded += delegate
			{
				if (Wnd != null)
				{
					grdTipNoSsk.xIsVisible(!TopKeyManager.CheckKey(Wnd.Desk.SellerMainNick, false));
				}

				if (!_isUiInited)
				{
					// When the tab is not selected, initialization waits for an outside call to
					// InitUi.
					if (_isInUsingTabItem)
					{
						InitUi();
					}
				}
			};
		}

		#region UI初始化

		/// <summary>
		/// 所在的tab是否处于选中状态
		/// </summary>
		private bool _isInUsingTabItem
		{
			get
			{
				// Assumes the control sits inside a TabItem in the visual tree.
				TabItem tabItem = this.xFindAncestor<TabItem>();
				return tabItem.IsSelected;
			}
		}

		/// <summary>
		/// 当选中此tab时初始化界面
		/// </summary>
		public void InitUi()
		{
			if (!_isUiInited)
			{
				// The flag is set before the work, so any later call returns at once.
				_isUiInited = true;
				ctlGoodsList.SetDesk(_desk);
				ctlKnowledgeSearchResult.SetDesk(_desk);
				// The search control receives both result callbacks and the goods list's loading
				// grid.
				ctlSearch.Init(_desk, OnSearchResultsChange, OnSearchKnowledgeOver, ctlGoodsList.grdLoading);
				ctlSearch.InitUI();
				grdTipNoSsk.xIsVisible(!TopKeyManager.CheckKey(Wnd.Desk.SellerMainNick, false));
			}
		}

		/// <summary>
		/// 搜索商品结束
		/// </summary>
		public void OnSearchGoodsOver()
		{
			ctlSearch.SearchGoodsOver();
		}

		#endregion


		/// <summary>
		/// 当收到搜索知识库结果
		/// </summary>
		/// <param name="knowledgeEntities"></param>
		void OnSearchKnowledgeOver(List<GoodsKnowledgeEntity> knowledgeEntities)
		{
			ShowKnowledgeOrGoodsList(false);
			ctlKnowledgeSearchResult.GqsNewSearchResult(knowledgeEntities);
		}

		/// <summary>
		/// 当收到搜索商品结果
		/// </summary>
		/// <param name="goodses"></param>
		void OnSearchResultsChange(List<GoodsInfoBasic> goodses)
		{
			ShowKnowledgeOrGoodsList(true);
			ctlGoodsList.UpdateGoodsInfo(goodses);
		}

		/// <summary>
		/// 显示知识库或者商品列表
		/// </summary>
		/// <param name="isShowGoodsList"></param>
		private void ShowKnowledgeOrGoodsList(bool isShowGoodsList)
		{
			// Returns early when the layout already matches, so repeated results of one kind do
			// not reset row heights or clear the goods list.
			if (_isSearchGoods == isShowGoodsList)
			{
				return;
			}
			_isSearchGoods = isShowGoodsList;

			if (isShowGoodsList)
			{
				//显示商品
				rdL1R1.Height = new GridLength(0);
				splitterL1.Visibility = Visibility.Collapsed;
				ctlKnowledgeSearchResult.Visibility = Visibility.Collapsed;

				//显示出话术的右边选项
				rd1.Height = LocalParams.Row1Height;
				splitterL2R1.Visibility = Visibility.Visible;
				ctlGoodsList.SetForOneGoods(false);
			}
			else
			{
				//显示知识库
				rdL1R1.Height = LocalParams.L1Row1Height;
				splitterL1.Visibility = Visibility.Visible;
				ctlKnowledgeSearchResult.Visibility = Visibility.Visible;

				// With GridUnitType.Auto the 70 is ignored and the row sizes to its content.
				rd1.Height = new GridLength(70, GridUnitType.Auto);
				splitterL2R1.Visibility = Visibility.Collapsed;
				// The list is emptied before switching to one-goods mode, so it stays empty until
				// a knowledge entry is selected.
				ctlGoodsList.UpdateGoodsInfo(new List<GoodsInfoBasic>());
				ctlGoodsList.SetForOneGoods(true);
			}
		}


		#region 界面显示

		private void splitterL2R1_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			// Both rows are saved after a drag, because the splitter changes the two heights
			// together.
			LocalParams.Row1Height = rd1.Height;
			LocalParams.Row2Height = rd2.Height;
		}

		internal void ShowOrHideCtlKnowledges(bool visibility)
		{
			if (visibility)
			{
				ctlKnowledges.Visibility = Visibility.Visible;
			}
			else
			{
				// Hidden keeps the control's layout space, unlike Collapsed.
				ctlKnowledges.Visibility = Visibility.Hidden;
			}
		}

		private void splitterL1_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			LocalParams.L1Row1Height = rdL1R1.Height;
			LocalParams.L1Row2Height = rdL1R2.Height;
		}

		#endregion


		/// <summary>
		/// 所在的窗口
		/// </summary>
		private WndAssist _wndDontUse;

		private WndAssist Wnd
		{
			get
			{
				// The lookup is cached once it finds a WndAssist; while the parent is not one, the
				// result is null and the lookup runs again on the next access.
				if (_wndDontUse == null)
				{
					_wndDontUse =     this.xFindParentWindow() as WndAssist;
				}
				return _wndDontUse;
			}
			set { _wndDontUse = value; }
		}

		private void lkSetSsk_Click(object sender, RoutedEventArgs e)
		{
			var sellerMain = Wnd.Desk.SellerMainNick;
			if (TopKeyManager.CheckKey(sellerMain, false))
			{
				//有授权码
				grdTipNoSsk.Visibility = Visibility.Collapsed;
			}
			else
			{
				// The wizard callback rechecks the key itself rather than relying on its argument.
				TopKeyManager.ShowSskInputWizard(sellerMain, b =>
				{
					grdTipNoSsk.xIsVisible(!TopKeyManager.CheckKey(sellerMain, false));
				});
			}
		}

		private void OnCtlGoodsListGoodsSelected(object sender, GoodsSelectedEventArgs e)
		{
			if (e.SelectedGoods == null)
			{
				ctlKnowledges.NavNoGoods();
				return;
			}
			ctlKnowledges.ShowKnowledge(e.SelectedGoods.BasicInfo.NumIid, _desk);
		}

		private void OnKnowledgeSelected(object sender, KnowledgeSelectedEventArgs knowledgeSelectedEventArgs)
		{
			if (knowledgeSelectedEventArgs.SelectedEntity == null)
			{
				// Passes null here, whereas the knowledge layout passes an empty list.
				ctlGoodsList.UpdateGoodsInfo(null);
			}
			else
			{
				// The goods info is fetched by NumIid and DbAccount, and the callback shows it as
				// the only item in the list.
				BasicGoodsInfoManager.UseGoodsInfoByNumiid(knowledgeSelectedEventArgs.SelectedEntity.NumIid, knowledgeSelectedEventArgs.SelectedEntity.DbAccount, goodsInfo =>
				{
					ctlGoodsList.UpdateGoodsInfo(new List<GoodsInfoBasic> { goodsInfo });
				}, null);
			}
		}
	}
}
