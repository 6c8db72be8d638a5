/*
 * A modal dialog that lists provinces as check boxes. Provinces in the exclusion list are left
 * out, and those in the selected list start checked. Show returns the checked names after OK;
 * after Cancel, or when closed any other way, it returns null.
 */
using EaseTalk.AssistWindow.Widget.Right.Logis.Data;
using ErenLib.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EaseTalk.Options.Logis
{
	/// <summary>
	/// WndPrivinceSelector.xaml 的交互逻辑
	/// </summary>
	public partial class WndPrivinceSelector : Common.Windows.EtWindow
	{
		List<string> Result;
		public WndPrivinceSelector(List<string> selectedPrivinces, List<string> exsitPrivinces)
		{
			InitializeComponent();
			Init(selectedPrivinces, exsitPrivinces);
		}

		public static List<string> Show(List<string> selectedPrivinces, List<string> exsitPrivinces, Window owner)
		{
			var w = new WndPrivinceSelector(selectedPrivinces, exsitPrivinces);
			w.ShowDialogEx();
			return w.Result;
		}
		public static void Test()
		{
			Show(null, null, null);
		}

		void Init(List<string> selectedPrivinces, List<string> exsitPrivinces)
		{
			if (selectedPrivinces == null)
				selectedPrivinces = new List<string>();
			if (exsitPrivinces == null)
				exsitPrivinces = new List<string>();

			List<string> privinces = AreaMgr.GetProvinceList();
			foreach (var item in exsitPrivinces)
			{
				// List.Remove drops only the first match, and names not in the province list are
				// ignored.
				privinces.Remove(item);
			}

			foreach (var item in privinces)
			{
				// Tag holds the province name, which BtnOk_Click reads back.
				CheckBox cBox = new CheckBox() { Content = item, IsChecked = selectedPrivinces.Contains(item), Tag = item };
				this.lboxProvince.Items.Add(cBox);
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Result = null;
			this.Close();
		}

		private void BtnOk_Click(object sender, RoutedEventArgs e)
		{
			// A new list is always created here, so OK with nothing checked returns an empty list
			// rather than null.
			Result = new List<string>();

			foreach (CheckBox item in this.lboxProvince.Items)
			{
				if (item.IsChecked == true)
				{
					Result.Add(item.Tag as string);
				}
			}

			this.Close();
		}
	}
}
