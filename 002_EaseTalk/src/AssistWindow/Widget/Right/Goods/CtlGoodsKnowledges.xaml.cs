/*
 * Shows the knowledge entries of one goods item as a stack of CtlOneKnowledge controls in lstBody,
 * rebuilt from GoodsKnowledgeManager on each ShowKnowledge call. ShowKnowledge must run first,
 * because it stores the item id and desk that Refresh, the menu handlers and the child controls
 * use. Child controls raise events that move their entry to the top or remove it, and the handlers
 * find that entry by entity id through its Tag. The visible tip panel works as a busy flag: while
 * it shows, UserOpAction blocks sync, export and import and shows the tip text instead.
 */
using Wpf.Controls;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using ErenLib;
using ErenLib.Wpf;
using Forms = System.Windows.Forms;
using ErenLib.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EaseTalk.Common;
using EaseTalk.Common.Db;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalkClientServerShare.Entity;
using ErenLib.Extensions;
using System.Xml.Linq;
using Xceed.Wpf.Toolkit;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
	/// <summary>
	/// Interaction logic for CtlGoodsKnowledges.xaml
	/// </summary>
	public partial class CtlGoodsKnowledges : UserControl
	{
		/// <summary>
		/// Set only by ShowInTrade and never reset, so once set, every later ShowKnowledge titles
		/// the list with the goods title.
		/// </summary>
		bool _isShowInTrade;
		List<GoodsKnowledgeEntity> _klist;
		ChatDesk _desk;
		/// <summary>
		/// Zero means no item has been shown yet, and Refresh then does nothing.
		/// </summary>
		long _numiid;
		public CtlGoodsKnowledges()
		{
			InitializeComponent();
		}
		
		public void ShowInTrade()
		{
			_isShowInTrade = true;
			this.btnClose.Visibility = Visibility.Visible;
		}

		public void Refresh()
		{
			if (_numiid != 0)
			{
				if(_desk!=null)
				   ShowKnowledge(_numiid, _desk);
			}
		}

		public void ShowKnowledge(long a,ChatDesk b)
		{
			_numiid = a;
			_desk = b;
			_klist = GoodsKnowledgeManager.GetKnowledgeList(a, b.Seller, true);
			// In trade mode, when the basic info or its title is null, the title falls back to the
			// count, e.g. 3 entries give "商品知识(3)". The tooltip is only assigned when a title
			// exists, so otherwise it is left as it was.
			if (_isShowInTrade)
			{
				var title=BasicGoodsInfoManager.GetBasicGoodsInfo(a, b.SellerMainNick)?.Title;
				tblkTitle.Text = title ?? string.Format("商品知识({0})", _klist.Count);
				if (title != null)
					tblkTitle.ToolTip = title;
			}
			else
			{
				tblkTitle.Text = string.Format("商品知识({0})", _klist.Count);
			}
			
			// Clearing first keeps the children matching _klist one to one.
			lstBody.Children.Clear();
			foreach(var k in _klist.xSafeForEach())
			{
				AppendKnowledge(k);
			}

			cboxStackKn.IsChecked = Params.Goods.IsStackContentInQnEditor;
		}

		public void NavNoGoods()
		{
			tblkTitle.Text="";
			lstBody.Children.Clear();
		}

		/// <summary>
		/// Stores the entity in Tag so GetOneKnowledge and ClearAllKnowledge can reach it; b=true
		/// puts the control at the top, as used for newly added entries.
		/// </summary>
		CtlOneKnowledge AppendKnowledge(GoodsKnowledgeEntity a,bool b=false)
		{
			var c = new CtlOneKnowledge(a, _desk);
			c.Tag = a;
			// EvTopMost is wired to the edit handler, which moves the control to the first
			// position.
			c.EvTopMost+=ctl_EditRequested;
			c.EvDelete += ctl_DelRequested;
			if (b)
				lstBody.Children.Insert(0, c);
			else
			   lstBody.Children.Add(c);

			return c;
		}

		//编辑某条知识
		void ctl_EditRequested(object sender, GoodsKnowledgeEventArgs e)
		{
			if (lstBody.Children.Count == 0)
			{
				MsgBox.ShowFail("未找到该知识库,或知识库已失效", this);
				return;
			}

			var ctlFirst = lstBody.Children[0] as CtlOneKnowledge;
			var ctl = GetOneKnowledge(e.Entity.EntityId);
			if (ctl != null)
			{
				if (ctlFirst == ctl)
				{
					MsgBox.ShowWarn("这是刚刚编辑的哦，不必进行排序",null,this);
					return;
				}	

				// The click is recorded against the current first entry before the move, so it
				// must come before Remove and Insert.
				KnowledgeItemClickCountHelper.MarkGoodsClick(e.Entity.EntityId, ctlFirst.Entity.EntityId);

				lstBody.Children.Remove(ctl);
				lstBody.Children.Insert(0, ctl);
			}
			else
			{
				MsgBox.ShowFail("未找到该知识,或知识已失效", this);
			}
		}

		void ctl_DelRequested(object sender, GoodsKnowledgeEventArgs e)
		{
			var ctl = GetOneKnowledge(e.Entity.EntityId);
			if (ctl != null)
			{
				lstBody.Children.Remove(ctl);
			}
		}

		/// <summary>
		/// Linear scan that returns the first child whose Tag entity has this id, or null; the loop
		/// cast assumes every child is a CtlOneKnowledge.
		/// </summary>
		CtlOneKnowledge GetOneKnowledge(string a)
		{
			CtlOneKnowledge ret = null;

			foreach(CtlOneKnowledge c in lstBody.Children)
			{
				var g = c.Tag as GoodsKnowledgeEntity;
				if (g.EntityId == a)
				{
					ret = c;
					break;
				}
			}

			return ret;
		}

		private void menuItemNewKn_Click(object sender, RoutedEventArgs e)
		{
			if (EaseTalk.Common.QnHelper.Auth.Me(_desk.Seller, "商品知识-新增"))
			{
				// The callback adds the new entry at the top and expands it without reloading from
				// the manager.
				WndGoodsKnowledgeEditor.AddNew(_desk.Seller, _numiid, new Action<GoodsKnowledgeEntity>((k) =>
				{
					var ctl = AppendKnowledge(k,true);
					ctl.IsExpanded = true;
				}));
			}
		}

		private void menuItemDbSyn_Click(object sender, RoutedEventArgs e)
		{
			UserOpAction(() => DbSync());
		}

		void DbSync()
		{
			// Showing the tip before starting makes UserOpAction block other operations until the
			// finish handler clears it.
			EnsureErrorTip("正在初始化知识库，请稍候...");
			DbSyner.SynFinished += ChgSynFinishedHandler;
			DbSyner.Start(false);
		}

		void ChgSynFinishedHandler(object sender, DbSyner.SynFinishedEventArgs e)
		{
			// Unsubscribing here makes the handler run once per sync, so repeated syncs don't
			// stack handlers.
			DbSyner.SynFinished -= ChgSynFinishedHandler;
			ClearErrorTip();
			if (e.IsOk)
			{
				MsgBox.ShowWarn("初始化成功", null, null);
			}
			else
			{
				MsgBox.ShowFail("知识库初始化失败:" + e.Error + "  请联系在线客服进行初始化处理", null);
			}
		}

		private void menuItemClearKn_Click(object sender, RoutedEventArgs e)
		{
			if (EaseTalk.Common.QnHelper.Auth.Me(_desk.Seller, "商品知识-新增"))
			{
				MsgBox.ShowAsk("确定要清空该商品的全部知识吗？清空后知识及其图片将被删除，且不可恢复。", "询问", "清空商品知识", new Action<bool,bool>(ClearAllKnowledge), null, null);
			}
		}

		void ClearAllKnowledge(bool a, bool b)
		{
			// Runs when a is false or b is true; each entry is marked deleted, saved and its image
			// removed, then ShowKnowledge rebuilds the list from the manager.
			if (!a | b)
			{
				foreach (CtlOneKnowledge c in lstBody.Children)
				{
					var g = c.Tag as GoodsKnowledgeEntity;
					g.IsDeleted = true;
					DbHelper.Save(g, true);
					GoodsKnowledgeImageHelper.DeleteImage(g.ImgFileName);
				}
				ShowKnowledge(_numiid, _desk);
			}
		}

		/// <summary>
		/// Runs the action only when no tip is visible; otherwise it beeps and shows the current
		/// tip text.
		/// </summary>
		void UserOpAction(Action a)
		{
			var err = GetErrorTip();
			if (err != null)
			{
				Util.Beep();
				MsgBox.ShowWarn(err, "询问", null, null);
			}
			else
			{
				if (a != null)
					a();
			}
		}

		private void MenuItemTemplateExport_Click(object sender, RoutedEventArgs e)
		{
			if (EaseTalk.Common.QnHelper.Auth.KQyQnTemplate(_desk.Seller))
			    UserOpAction(() => DoTemplateExport());
		}
		private void MenuItemKnowledgeExport_Click(object sender, RoutedEventArgs e)
		{
			if (EaseTalk.Common.QnHelper.Auth.KQyQnTemplate(_desk.Seller))
				UserOpAction(() => DoKnowledgeExport());
		}

		void DoTemplateExport()
		{
			KnowledgeTemplateExporterV2.Export(_desk.SellerMainNick, () => EnsureErrorTip("正在导出知识模板..."), ClearErrorTip);
		}

		void DoKnowledgeExport()
		{
			KnowledgeExporterV2.Export(_desk.SellerMainNick, () => EnsureErrorTip("正在导出知识库..."), ClearErrorTip);
		}

		void EnsureErrorTip(string a)
		{
			this.grdTip.Visibility = Visibility.Visible;
			this.tblkTip.Text = a ?? "";
		}

		string GetErrorTip()
		{
			string ret = null;
			if (this.grdTip.Visibility == Visibility.Visible)
			{
				ret = this.tblkTip.Text;
			}

			return ret;
		}

		/// <summary>
		/// Unlike EnsureErrorTip, clearing goes through DispatcherEx.xInvoke, since it is passed as
		/// a completion callback to exporters and the sync handler.
		/// </summary>
		void ClearErrorTip()
		{
			DispatcherEx.xInvoke(new Action(() =>
			{
				this.grdTip.Visibility = Visibility.Collapsed;
				this.tblkTip.Text = "";
			}));
		}

		//导入知识库事件
		private void menuItemImportKnowledge_Click(object sender, RoutedEventArgs e)
		{
			UserOpAction(() => DoImportKnowledge());
		}

		void DoImportKnowledge()
		{
			if (EaseTalk.Common.QnHelper.Auth.Check(_desk.Seller, "商品知识-导入"))
			{
				KnowledgeImporter.Import(_desk.SellerMainNick, () => EnsureErrorTip("正在导入知识库..."), () =>
				{
					ClearErrorTip();
					// After import, the enclosing CtlGoods, if any, is refreshed so the new data
					// appears.
					this.xFindAncestor<CtlGoods>()?.Refresh();
				});
			}
		}

		private void cboxStackKn_Click(object sender, RoutedEventArgs e)
		{
			// Flips the stored setting and then sets the checkbox from it, so the checkbox always
			// mirrors Params rather than its own toggled state.
			var a = Params.Goods.IsStackContentInQnEditor;
			Params.Goods.IsStackContentInQnEditor = !a;
			cboxStackKn.IsChecked = Params.Goods.IsStackContentInQnEditor;
		}
	}
}
