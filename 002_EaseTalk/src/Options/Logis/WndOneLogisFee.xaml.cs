/*
 * Dialog for one shipping-fee region of a company and seller: a first fee, a first weight, a
 * continuing fee, a continuing weight, and a comma-separated province list. Create and Edit open
 * it through ShowDialog. Their callbacks act only when the Yes button closed the window: they
 * build a LogisRegion from the fields and give it to LogisPriceMgr to add, or to replace the
 * original. The four numeric properties read their text boxes and fall back to defaults when the
 * text does not parse. The LostFocus handlers rewrite invalid or negative entries. The province
 * picker is given the provinces used by the company's other regions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using EaseTalk.Common;
using EaseTalk.Common.Windows;
using EaseTalk.AssistWindow.Widget.Right.Logis.Data;
using ErenLib;
using ErenLib.Extensions;

namespace EaseTalk.Options.Logis
{
    /// <summary>
    /// WndOneLogisFee.xaml 的交互逻辑
    /// </summary>
    public partial class WndOneLogisFee : EtWindow
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Create(string company, string seller, Action onClosed, Window owner)
        {
            var wnd = new WndOneLogisFee(company, seller);
            // The callback checks IsCloseByYesButton, so closing any other way saves nothing.
            // ConvertToRegion is non-null here because CheckBeforeYes blocks Yes while the
            // province list is empty.
            wnd.ShowDialog(seller, owner, () =>
            {
                if (wnd.IsCloseByYesButton)
                {
                    LogisRegion region = wnd.ConvertToRegion(company);
                    LogisPriceMgr.AddNewRegion(company, seller, region);
                    onClosed?.Invoke();
                }
            }, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Edit(string company, string seller, LogisRegion region, Action onClosed, Window owner)
        {
            var wnd = new WndOneLogisFee(company, seller, region);
            wnd.ShowDialog(seller, owner, () =>
            {
                if (wnd.IsCloseByYesButton)
                {
                    LogisRegion newRegion = wnd.ConvertToRegion(company);
                    // Both the new and the original region are passed so the manager can tell
                    // which entry to replace.
                    LogisPriceMgr.ModifyRegion(company, seller, newRegion, region);
                    onClosed?.Invoke();
                }
            }, false);
        }

        #region variable
        private string Company { get; set; }
        private LogisRegion _oriRegion;
        /// <summary>
        /// Used by the getters when parsing fails, by the LostFocus handlers on bad input, and by
        /// IniUI and Reset.
        /// </summary>
        private const double _feeDefault = 10.0;
        private const double _weightDefault = 1.0;
        #endregion

        #region UI properties
        /// <summary>
        /// Each numeric property reads its text box on every get, so the value always reflects the
        /// current text rather than a cached number.
        /// </summary>
        private double InitialFee
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ConvertToDouble(tboxSouFei, _feeDefault);
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => tboxSouFei.Text = value.ToString();
        }
        private double InitialWeight
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ConvertToDouble(tboxSouZhong, _weightDefault);
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => tboxSouZhong.Text = value.ToString();
        }
        private double RemainFee
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ConvertToDouble(tboxXuFei, _feeDefault);
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => tboxXuFei.Text = value.ToString();
        }
        private double RemainWeight
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ConvertToDouble(tboxXuZhong, _weightDefault);
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => tboxXuZhong.Text = value.ToString();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double ConvertToDouble(TextBox tb, double defaultVal)
        {
            // Any parse failure is swallowed and the default is returned: empty text or "abc" in
            // the fee box yields 10.0.
            double res = defaultVal;
            try
            {
                res = Convert.ToDouble(tb.Text);
            }
            catch { }
            return res;
        }
        // 省份列，用逗号隔开
        private string ProvinceCsv
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => tboxProvinceCsv.Text.Trim();
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => tboxProvinceCsv.Text = value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal List<string> GetProvinceList()
        {
            // RemoveEmptyEntries drops blank items, so "a,,b" gives two provinces.
            return ProvinceCsv.xSplitByComma(StringSplitOptions.RemoveEmptyEntries).ToList();
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WndOneLogisFee(string company, string seller, LogisRegion region=null)
        {
            InitializeComponent();
            Seller = seller;
            Company = company;

            // With a region, the fields start from its stored values; without one, they start from
            // the defaults and an empty province list.
            if (region != null)
            {
                _oriRegion = region;
                Title = "修改运费";
                InitialFee = region.InitFee;
                InitialWeight = region.InitWeight;
                RemainFee = region.RemainFee;
                RemainWeight = region.RemainWeight;
                ProvinceCsv = region.ProvincesCsv;
            }
            else
            {
                Title = "添加新运费";
                IniUI();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void IniUI()
        {
            InitialFee = _feeDefault;
            InitialWeight = _weightDefault;
            RemainFee = _feeDefault;
            RemainWeight = _weightDefault;
            ProvinceCsv = "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal LogisRegion ConvertToRegion(string company)
        {
            // An empty trimmed province list yields null instead of a region.
            if (string.IsNullOrEmpty(ProvinceCsv))
                return null;
            return new LogisRegion(company, InitialFee, RemainFee, InitialWeight, RemainWeight, GetProvinceList());
        }

        #region event listeners

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btYes_Click(object sender, RoutedEventArgs e)
        {
            if (CheckBeforeYes())
            {
                // The flag must be set before Close so that the ShowDialog callback sees it.
                IsCloseByYesButton = true;
                Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckBeforeYes()
        {
            string err = null;
            // Fields are checked in a fixed order and only the first problem is reported. Each
            // text box except the province box gets focus. Only blank text is rejected here;
            // unparsable numbers are handled by the LostFocus handlers.
            if (string.IsNullOrEmpty(ProvinceCsv))
            {
                err = "请选择省份";
            }
            else if (string.IsNullOrWhiteSpace(tboxSouFei.Text))
            {
                err = "必须填写首费";
                tboxSouFei.Focus();
            }
            else if (string.IsNullOrWhiteSpace(tboxSouZhong.Text))
            {
                err = "必须填写首重";
                tboxSouZhong.Focus();
            }
            else if (string.IsNullOrWhiteSpace(tboxXuFei.Text))
            {
                err = "必须填写续费";
                tboxXuFei.Focus();
            }
            else if (string.IsNullOrWhiteSpace(tboxXuZhong.Text))
            {
                err = "必须填写续重";
                tboxXuZhong.Focus();
            }
            if (!string.IsNullOrEmpty(err))
            {
                MsgBox.Ok(err);
            }
            return string.IsNullOrEmpty(err);
        }
        /// <summary>
        /// Only btYes_Click sets this to true.
        /// </summary>
        private bool IsCloseByYesButton = false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            IsCloseByYesButton = false;
            Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btSelectProv_Click(object sender, RoutedEventArgs e)
        {
            SelectProvince();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SelectProvince()
        {
            try
            {
                List<string> thisProvince = GetProvinceList();
                // 其他地区分配的的省份
                List<string> otherRegionProvs = GetOtherRegionProvinces();
                // 弹出供选择省份
                var provinces = WndPrivinceSelector.Show(thisProvince, otherRegionProvs, this);
                // A null result from the selector leaves the current province text unchanged;
                // otherwise the chosen list is written back as comma-separated text.
                if (provinces != null)
                    ProvinceCsv = provinces.xToCsvStringWithoutEscape();
            }
            catch (Exception ex)
            {
                // Failures are logged and shown to the user rather than thrown out of the click
                // handler.
                Log.Exception(ex);
                MsgBox.Ok(ex.Message, this);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> GetOtherRegionProvinces()
        {
            // 所有快递的省份列表2
            List<string> list = new List<string>();
            // 此公司其他地区所用到的省份
            var otherRegions = LogisPriceMgr.GetLogisRegions(Company, Seller);
            if (!otherRegions.xIsNullOrEmpty())
            {
                // A region is treated as the one being edited when its stored ProvincesCsv equals
                // the current box text exactly. Its provinces are therefore left out of the
                // excluded list.
                list = otherRegions
                    .Where(y => y.ProvincesCsv != ProvinceCsv)
                    .SelectMany(y => y.ProvinceList).ToList();
            }
            return list;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tboxSouFei_LostFocus(object sender, RoutedEventArgs e)
        {
            double val = 10.0;
            try
            {
                val = Convert.ToDouble(tboxSouFei.Text.Trim());
                // Throwing on a negative value routes it through the same catch as unparsable
                // text, so "-3" and "x" both reset to the default and pull focus back.
                if (val < 0)
                    throw new Exception("必须为非负数");
            }
            catch
            {
                val = _feeDefault;
                tboxSouFei.Focus();
                MsgBox.Ok("您输入的不是有效的数字，已重置为默认值", this);
            }
            // Writing the value back normalises the text; for example, " 12.50 " becomes "12.5".
            InitialFee = val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tboxSouZhong_LostFocus(object sender, RoutedEventArgs e)
        {
            double val = 1.0;
            try
            {
                val = Convert.ToDouble(tboxSouZhong.Text.Trim());
                if (val < 0)
                    throw new Exception("必须为非负数");
            }
            catch
            {
                val = _weightDefault;
                tboxSouZhong.Focus();
                MsgBox.Ok("您输入的不是有效的数字，已重置为默认值", this);
            }
            // Same check and reset as the first-fee box, using the weight default of 1.0.
            InitialWeight = val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tboxXuFei_LostFocus(object sender, RoutedEventArgs e)
        {
            double val = 10.0;
            try
            {
                val = Convert.ToDouble(tboxXuFei.Text.Trim());
                if (val < 0)
                    throw new Exception("必须为非负数");
            }
            catch
            {
                val = _feeDefault;
                tboxXuFei.Focus();
                MsgBox.Ok("您输入的不是有效的数字，已重置为默认值", this);
            }
            // Same handling for the continuing fee, resetting to 10.0.
            RemainFee = val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tboxXuZhong_LostFocus(object sender, RoutedEventArgs e)
        {
            double val = 1.0;
            try
            {
                val = Convert.ToDouble(tboxXuZhong.Text.Trim());
                if (val < 0)
                    throw new Exception("必须为非负数");
            }
            catch
            {
                val = _weightDefault;
                tboxXuZhong.Focus();
                MsgBox.Ok("您输入的不是有效的数字，已重置为默认值", this);
            }
            // Same handling for the continuing weight, resetting to 1.0.
            RemainWeight = val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tboxProvinceCsv_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Pressing the mouse on the province box opens the selector, so provinces are chosen
            // from the list rather than typed.
            SelectProvince();
        }

        // 重置
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btReset_Click(object sender, RoutedEventArgs e)
        {
            // In edit mode this also resets every field to the defaults and clears the provinces,
            // rather than restoring the region being edited.
            IniUI();
        }
        #endregion
    }
}
