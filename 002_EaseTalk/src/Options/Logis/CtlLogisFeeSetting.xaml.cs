/*
 * Holds one fee region's initial fee and weight, remaining fee and weight, and a comma-separated
 * province list in text boxes, and turns them into a LogisRegion. The four numeric properties read
 * their box through GetDoubleOrDefault, so empty or unparsable text reads as 10 for fees and 1 for
 * weights. Each box has a TextChanged handler that rejects unparsable or negative entries by
 * showing an error and writing the default back. Reset and the edit button restore every field to
 * its default.
 */
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using EaseTalk.AssistWindow.Widget.Right.Logis.Data;
using EaseTalk.Common;

namespace EaseTalk.Options.Logis
{
  /// <summary>
  /// Interaction logic for CtlLogisFeeSetting.xaml
  /// </summary>
  public partial class CtlLogisFeeSetting : UserControl
  {
    /// <summary>
    /// Fallback for both fee boxes, also written back by Reset and by the fee handlers on bad
    /// input.
    /// </summary>
    const double _feeDefault = 10;

    /// <summary>
    /// Fallback for both weight boxes, used the same way as _feeDefault.
    /// </summary>
    const double _weightDefault = 1;
    public CtlLogisFeeSetting()
    {
      InitializeComponent();
    }

    public double InitialFee
    {
      get { return GetDoubleOrDefault(tboxSouFei, _feeDefault); }
      set { tboxSouFei.Text = value.ToString(); }
    }

    public double InitialWeight
    {
      get { return GetDoubleOrDefault(tboxSouZhong, _weightDefault); }
      set { tboxSouZhong.Text = value.ToString(); }
    }

    public double RemainFee
    {
      get { return GetDoubleOrDefault(tboxXuFei, _feeDefault); }
      set { tboxXuFei.Text = value.ToString(); }
    }

    public double RemainWeight
    {
      get { return GetDoubleOrDefault(tboxXuZhong, _weightDefault); }
      set { tboxXuZhong.Text = value.ToString(); }
    }

    private double GetDoubleOrDefault(TextBox box, double defaultValue)
    {
      double result = defaultValue;
      try
      {
        result = Convert.ToDouble(box.Text);
      }
      catch
      {
      }
      return result;
    }

    public string Title
    {
      get { return gbox.Header.ToString(); }
      set { gbox.Header = value; }
    }

    public string ProvinceCsv
    {
      get { return tboxProvinceCsv.Text.Trim(); }
      set { tboxProvinceCsv.Text = value; }
    }

    internal List<string> GetProvinceList()
    {
      // Passes RemoveEmptyEntries, so stray commas such as in "A,,B" add no blank names.
      return ProvinceCsv.xSplitByComma(StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    internal void Reset()
    {
      InitialFee = _feeDefault;
      InitialWeight = _weightDefault;
      RemainFee = _feeDefault;
      RemainWeight = _weightDefault;
      ProvinceCsv = "";
    }

    internal LogisRegion ToLogisRegion(string title)
    {
      // ProvinceCsv is trimmed, so a box holding only spaces also yields null and no region is
      // built.
      if (string.IsNullOrEmpty(this.ProvinceCsv))
        return null;

      // Fees come before weights: initial fee, remaining fee, initial weight, remaining weight.
      return new LogisRegion(title, InitialFee, RemainFee, InitialWeight, RemainWeight, this.GetProvinceList());

    }

    private void tboxSouFei_TextChanged(object sender, TextChangedEventArgs e)
    {
      // On non-empty unparsable or negative text the user sees an error, and the box is overwritten with the
      // default of 10.
      double fee = _feeDefault;
      // Blank text is left alone so the user can clear a box while typing, and the getter then
      // reports the default.
      if (string.IsNullOrWhiteSpace(tboxSouFei.Text))
        return;
      try
      {
        fee = Convert.ToDouble(tboxSouFei.Text.Trim());
        if (fee < 0)
          throw new Exception("数值必须大于0！");
      }
      catch
      {
        MsgBox.Error("请输入合理的费用数值（数值类型,必须大于0的数值！）。", this);
        // Writing "10" raises TextChanged again, but that text parses, so the handler finishes
        // without a second error.
        this.InitialFee = _feeDefault;
      }
    }

    private void tboxSouZhong_TextChanged(object sender, TextChangedEventArgs e)
    {
      double weight = _weightDefault;
      if (string.IsNullOrWhiteSpace(tboxSouZhong.Text))
        return;
      try
      {
        weight = Convert.ToDouble(tboxSouZhong.Text.Trim());
        if (weight < 0)
          throw new Exception("数值必须大于0！");
      }
      catch
      {
        MsgBox.Error("请输入合理的费用数值（数值类型,必须大于0的数值！）。", this);
        // Same checks as the fee handler, but the fallback is a weight of 1.
        InitialWeight = _weightDefault;
      }
    }

    private void tboxXuZhong_TextChanged(object sender, TextChangedEventArgs e)
    {
      double weight = _weightDefault;
      if (string.IsNullOrWhiteSpace(tboxXuZhong.Text))
        return;
      try
      {
        weight = Convert.ToDouble(tboxXuZhong.Text.Trim());
        if (weight < 0)
          throw new Exception("数值必须大于0！");
      }
      catch
      {
        MsgBox.Error("请输入合理的费用数值（数值类型,必须大于0的数值！）。", this);
        RemainWeight = _weightDefault;
      }
    }

    private void tboxXuFei_TextChanged(object sender, TextChangedEventArgs e)
    {
      double fee = _feeDefault;
      if (string.IsNullOrWhiteSpace(tboxXuFei.Text))
        return;
      try
      {
        fee = Convert.ToDouble(tboxXuFei.Text.Trim());
        if (fee < 0)
          throw new Exception("数值必须大于0！");
      }
      catch
      {
        MsgBox.Error("请输入合理的费用数值（数值类型,必须大于0的数值！）。", this);
        RemainFee = _feeDefault;
      }
    }

    private void btEdit_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      this.Reset();
    }

  }
}
