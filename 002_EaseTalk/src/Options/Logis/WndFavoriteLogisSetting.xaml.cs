/*
 * Lets the user choose a seller's favourite logistics companies and order them by priority. InitUI
 * shows every company as a check box, pre-checked when already saved, and fills the favourite list
 * from the saved names. Checking or unchecking a box adds or removes its name in that list. The up
 * and down buttons move the selected name one place. OK saves the names in list order and closes,
 * while Cancel closes without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ErenLib;
using ErenLib.Wpf.Extensions;
using EaseTalk.Common;
using EaseTalk.Common.Windows;
using System.Collections;
using EaseTalkClientServerShare;
using EaseTalk.AssistWindow.Widget.Right.Logis.Data;

namespace EaseTalk.Options.Logis
{
  /// <summary>
  /// 设置当前客服人员的""常用物流公司""
  /// 逻辑：先获取所有物流公司对象。再获取打开窗口时已保存的""常用物流公司""。给每个物流公司设置Checked属性。
  /// 如果选中,则将该物流公司加入到常用物流公司的ListBox。
  /// </summary>
  public partial class WndFavoriteLogisSetting : EtWindow
  {
    public WndFavoriteLogisSetting(string seller)
    {
      InitializeComponent();
      // Seller must be set before InitUI, which reads it for both lookups.
      this.Seller = seller;
      InitUI();
    }

    /// <summary>
    /// 从外部打开该窗口的方式
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="seller"></param>
    public static void MyShowDialog(Window owner, string seller)
    {
      var wnd = new WndFavoriteLogisSetting(seller);
      wnd.ShowDialogEx(owner, seller);
    }

    void InitUI()
    {
      var linkedList = LogisPartner.GetMyPartnerNameList(this.Seller);
      // The company list is looked up by the part of the seller name returned by
      // TbNickHelper.GetMainPart, while the saved favourites use the full name.
      var total = LogisPartner.GetAllCompany(TbNickHelper.GetMainPart(this.Seller));
      foreach (var p in total)
      {
        // IsChecked is set before the handlers are attached, so pre-checked boxes don't add their
        // names a second time. UpdateFavouriteBox fills the saved names instead.
        var cb = new CheckBox()
        {
          Content = p.Name,
          IsChecked = linkedList.Contains(p.Name),//之前设的
          Tag = p.Name
        };
        cb.Checked += cb_Checked;
        cb.Unchecked += cb_Unchecked;
        lboxAllCompny.Items.Add(cb);
      }
      UpdateFavouriteBox();
    }

    void cb_Unchecked(object sender, RoutedEventArgs e)
    {
      var cb = sender as CheckBox;
      // Items.Remove drops the first string equal to the name kept in Tag.
      lboxFavorite.Items.Remove(cb.Tag as string);
    }
    void cb_Checked(object sender, RoutedEventArgs e)
    {
      var cb = sender as CheckBox;
      lboxFavorite.Items.Add(cb.Tag as string);
    }

    /// <summary>
    /// 查出客服人员已设为"常用"的物流公司
    /// </summary>
    void UpdateFavouriteBox()
    {
      lboxFavorite.Items.Clear();
      // Names are added in the order they were saved, which is the priority order.
      lboxFavorite.Items.xAddRange(LogisPartner.GetMyPartnerNameList(this.Seller));
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// 保存Favourites中“物流公司”设置，并关闭窗口
    /// </summary>
    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
      var favouriteList = new List<string>();
      // The list's current order, after any up or down moves, is passed on as the priority order.
      foreach (string f in lboxFavorite.Items as IEnumerable)
      {
        Util.Assert(!string.IsNullOrEmpty(f),"","镜像物流中出现非string元素。","");
        favouriteList.Add(f);
      }
      LogisPartner.UpdateFavoritePartners(favouriteList, this.Seller);
      this.Close();
    }

    /// <summary>
    /// The selected company is already at the end of the list it would move towards.
    /// </summary>
    void NotifyCannotMove()
    {
      MsgBox.Warning("已经不能再移动了！");
    }

    /// <summary>
    /// 降低一个优先级
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void BtnDown_Click(object sender, RoutedEventArgs e)
    {
      int index = this.lboxFavorite.SelectedIndex;
      if (index < 0)
      {
        MsgBox.Warning("请先选中列表项目！");
        return;
      }
      else if (index == this.lboxFavorite.Items.Count - 1)
        NotifyCannotMove();
      else
      {
        // The item is read before RemoveAt because removing it changes the selection, so the index
        // is also set again afterwards. For [A,B,C] with B selected, removing at 1 gives [A,C],
        // inserting at 2 gives [A,C,B], and the selection becomes 2.
        var item = this.lboxFavorite.SelectedItem as string;
        this.lboxFavorite.Items.RemoveAt(index);
        this.lboxFavorite.Items.Insert((index + 1), item);
        this.lboxFavorite.SelectedIndex = index + 1;
      }
    }
    /// <summary>
    /// 提高一个优先级
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void BtnUp_Click(object sender, RoutedEventArgs e)
    {
      int index = this.lboxFavorite.SelectedIndex;
      if (index < 0)
      {
        MsgBox.Warning("请先选中列表项目！");
        return;
      }
      else if (index == 0)
        NotifyCannotMove();
      else
      {
        // Works like BtnDown in the other direction: for [A,C,B] with B at index 2, the list
        // becomes [A,B,C] and the selection becomes 1.
        var item = this.lboxFavorite.SelectedItem as string;
        this.lboxFavorite.Items.RemoveAt(index);
        this.lboxFavorite.Items.Insert((index - 1), item);
        this.lboxFavorite.SelectedIndex = index - 1;
      }
    }
  }
}
