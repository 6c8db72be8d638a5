/*
 * A window for the seller's courier fee rules. When it loads, it fills a company combo box from
 * three lists and shows that company's price regions in a grid. Changing the selection rebinds the
 * grid. Hyperlinks in each row open the edit window or delete the rule. Adding and editing go
 * through WndOneLogisFee, which is given rebind as a callback.
 */
using EaseTalk.AssistWindow;
using EaseTalk.AssistWindow.Widget.Right.Logis.Data;
using EaseTalk.Common;
using EaseTalk.Common.Windows;
using EaseTalk.Help;
using EaseTalkClientServerShare;
using ErenLib;
using ErenLib.Wpf;
using ErenLib.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using System.Windows;
using System.Windows.Shell;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EaseTalk.Options.Logis
{
	/// <summary>
	/// WndLogisFeeSetting.xaml 的交互逻辑
	/// </summary>
	public partial class WndLogisFeeSetting : EtWindow
	{
		public WndLogisFeeSetting()
		{
			try
			{
				InitializeComponent();

				if (!DesignerProperties.GetIsInDesignMode(this))
				{
					// OnLoaded reads this.Seller and loads data, so it is hooked only when not
					// running in the XAML designer.
					this.Loaded += OnLoaded;
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex, MethodInfo.GetCurrentMethod().Name, this.GetType().Name);
				MsgBox.Msg(ex.Message);
			}
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Unhooking first means the loading runs once even if Loaded fires again.
			this.Loaded -= OnLoaded;

			// 加载快递公司
			{
				List<string> cs1 = LogisPartner.GetMyPartnerNameList(this.Seller); // 合作平台
				List<string> cs2 = LogisPartner.GetAllCompanyName(TbNickHelper.GetMainPart(this.Seller)); // 全国快递
				List<string> cs3 = LogisPriceMgr.GetCompanysHasPrice(this.Seller); // 我设置过规则的快递
				// The groups are added in order: companies with saved rules, then partner
				// platforms, then all national companies. Names already added are stripped from
				// the later lists, so each company appears once. Example: cs3={A}, cs1={A,B},
				// cs2={A,B,C} gives A, separator, B, separator, C.
				if (cs3 != null && cs3.Count > 0)
				{
					combCompany.Items.xAddRange(cs3);
					combCompany.Items.Add(new Separator());
					removeProvinceExist(cs1, cs3);
					removeProvinceExist(cs2, cs3);
				}
				if (cs1 != null && cs1.Count > 0)
				{
					combCompany.Items.xAddRange(cs1);
					combCompany.Items.Add(new Separator());
					removeProvinceExist(cs2, cs1);
				}
				combCompany.Items.xAddRange(cs2);

				// A separator follows only a non-empty group, so index 0 is always a company name.
				if (combCompany.Items.Count > 0)
					combCompany.SelectedIndex = 0;
			}

			rebind();
		}

		// 去除已经加入过的公司
		void removeProvinceExist(List<string> source, List<string> ignoreList)
		{
			// The list is edited in place, and i steps back after each RemoveAt so the item that
			// shifts into slot i is also checked. A null or empty source is left as it is.
			if (source == null || source.Count == 0) return;
			for (int i = 0; i < source.Count; i++)
			{
				if (ignoreList.Contains(source[i]))
				{
					source.RemoveAt(i);
					i--;
				}
			}
		}


		string getCompany()
		{
			return combCompany.SelectedItem.ToString();
		}

		/// <summary>
		/// RowData is the grid's view of one LogisRegion, with numbers preformatted as strings.
		/// Region keeps the original object for editing and deleting.
		/// </summary>
		class RowData
		{
			/// <summary>
			/// These labels are the same strings onGridCommand compares against the hyperlink's
			/// NavigateUri.
			/// </summary>
			public string Delete { get { return "删"; } }
			public string Edit { get { return "改"; } }
			public string InitFee { get; private set; }
			public string RemainFee { get; private set; }
			public string InitWeight { get; private set; }
			public string RemainWeight { get; private set; }
			public string ProvincesCsv { get; private set; }
			public LogisRegion Region { get; private set; }

			public RowData(LogisRegion o)
			{
				this.Region = o;
				InitFee = o.InitFee.ToString();
				InitWeight = o.InitWeight.ToString();
				RemainFee = o.RemainFee.ToString();
				RemainWeight = o.RemainWeight.ToString();
				ProvincesCsv = o.ProvincesCsv;
			}
		}
		void rebind()
		{
			List<LogisRegion> rs = LogisPriceMgr.GetLogisRegions(getCompany(), this.Seller);
			this.dgMain.ItemsSource = rs.Select(x => new RowData(x));
		}
		void myAdd(object sender, RoutedEventArgs e)
		{
			WndOneLogisFee.Create(getCompany(), this.Seller, rebind, this);
		}

		void close(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		void onGridCommand(object sender, RoutedEventArgs e)
		{
			// The target row comes from the grid's SelectedItem, and the action comes from the
			// clicked hyperlink's NavigateUri text.
			var rowData = (RowData)this.dgMain.SelectedItem;
			if (rowData == null) return;

			Hyperlink hyp = e.OriginalSource as Hyperlink;
			if (hyp == null) return;

			var userAction = hyp.NavigateUri.OriginalString;

			#region rowData

			if (userAction == "改")
			{
				WndOneLogisFee.Edit(getCompany(), this.Seller, rowData.Region, rebind, this);
			}
			else if (userAction == "删")
			{
				// Deletion goes on only when EnsureAcceptTips returns true.
				if (QnHelper.Auth.EnsureAcceptTips(this.Seller, true) == false) return;

				var b = MsgBox.YesNo("是否要删除该价格规则？", "提醒", "删除该方案之后不可恢复，您确定吗？", this);
				if (b)
				{
					string cmpName = getCompany();
					// The company's full region list is reloaded. Every entry matching this row's
					// Company and ProvincesCsv is removed, and the whole list is saved back before
					// the grid refreshes.
					List<LogisRegion> rs = LogisPriceMgr.GetLogisRegions(cmpName, this.Seller);
					rs.RemoveAll(a => a.Company == rowData.Region.Company && a.ProvincesCsv == rowData.Region.ProvincesCsv);
					LogisPriceMgr.SaveLogisRegions(cmpName, rs, this.Seller);
					rebind();
				}
			}
			else
			{
				// Any action text other than the two labels throws.
				throw new Exception();
			}

			#endregion
		}

		public static void MyShowDialog(Window owner, string seller)
		{
			// Seller must be non-empty; it is passed on to ShowDialogEx.
			Util.Assert(!string.IsNullOrEmpty(seller), "卖家不能为空", MethodInfo.GetCurrentMethod().Name);

			var w = new WndLogisFeeSetting();
			w.ShowDialogEx(owner, seller);
		}

		private void EtWindow_Closed(object sender, EventArgs e)
		{
		}

		private void combCompany_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			rebind();
		}

		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			HelpManager.OpenHelp(NetHelp.Help(584));
		}
	}
}
