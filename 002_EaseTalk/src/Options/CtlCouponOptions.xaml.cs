/*
 * Edits a per-seller upper limit kept in Params.Coupon, keyed by the main part of the seller nick
 * rather than the full nick. InitUI shows the stored number. When QnHelper.Auth reports the seller
 * as not authed, InitUI makes the box read-only and shows an explanatory tip, and Save and
 * RestoreDefault only touch the stored value for authed sellers. Input is held to 0 to 1000 twice:
 * tboxMax_LostFocus corrects the box as the user leaves it, and Save clamps again before writing.
 */
using EaseTalkClientServerShare;
using System;
using System.Windows;
using System.Windows.Controls;
using EaseTalk.Common;

namespace EaseTalk.Options
{
    /// <summary>
    /// CtlCouponOptions.xaml 的交互逻辑
    /// </summary>
    public partial class CtlCouponOptions : UserControl, IOptions
    {
        /// <summary>
        /// 当前卖家
        /// </summary>
        private string _seller;

        /// <summary>
        /// 当前卖家主旺旺
        /// </summary>
        private string _sellerMain;


        /// <summary>
        /// ctor
        /// </summary>
        public CtlCouponOptions(string seller)
        {
            InitializeComponent();

            InitUI(seller);
        }

        /// <summary>
        /// 本配置项的种类
        /// </summary>
        public OptionEnum OptionType
        {
            get
            {
                return OptionEnum.Coupon;
            }
        }

        /// <summary>
        /// 获取本配置项的帮助数据
        /// </summary>
        /// <returns></returns>
        public Help.HelpData GetHelpData()
        {
            return null;
        }

        /// <summary>
        /// 初始化 UI
        /// </summary>
        public void InitUI(string seller)
        {
            _seller = seller;
            // All nicks with the same main part read and write one shared stored value.
            _sellerMain = TbNickHelper.GetMainPart(seller);
            tboxMax.Text = Params.Coupon.GetSellerMaxCountProhibit(_sellerMain).ToString();

            if(EaseTalk.Common.QnHelper.Auth.IsSellerAuthed(seller))
            {
                tboxMax.ToolTip = "【取值范围】0~1000";
                tblkTip.Visibility = Visibility.Collapsed;
            }
            else
            {
                string txt = string.Format("【{0}】使用的是七鱼机器人知识库中建议优惠，\r\n使用时不需要使用本功能，也不会生效", _sellerMain);
                tboxMax.ToolTip = txt;
                // Read-only blocks edits, and Save skips sellers who are not authed, so the shown
                // value is never written back for them.
                tboxMax.IsReadOnly = true;
                tblkTip.Text = txt;
                tblkTip.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 导航到帮助信息
        /// </summary>
        public void NavHelp()
        {
        }

        /// <summary>
        /// 恢复为默认设置
        /// </summary>
        public void RestoreDefault()
        {
            if (EaseTalk.Common.QnHelper.Auth.IsSellerAuthed(_seller))
            {
                // Restores the limit to 50 in storage only; tboxMax keeps its current text.
                Params.Coupon.SetSellerMaxCountProhibit(_sellerMain, 50);
            }
        }

        /// <summary>
        /// 保存参数
        /// </summary>
        public void Save(string seller)
        {
            if (EaseTalk.Common.QnHelper.Auth.IsSellerAuthed(_seller))
            {
                // Text that cannot be parsed falls back to the stored value passed as the second
                // argument; for example "1500" is clamped to 1000 and "-3" to 0 below.
                int num = ErenLib.Misc.ConvertEx.ToInt32Safe(tboxMax.Text.Trim(), Params.Coupon.GetSellerMaxCountProhibit(_sellerMain));
                if (num < 0)
                {
                    num = 0;
                }
                if (num > 1000)
                {
                    num = 1000;
                }

                Params.Coupon.SetSellerMaxCountProhibit(_sellerMain, num);
            }
        }


        private void tboxMax_LostFocus(object sender, RoutedEventArgs e)
        {
            int defValue = Params.Coupon.GetSellerMaxCountProhibit(_sellerMain);
            int num = 0;
            try
            {
                // If conversion throws, num keeps 0, so after the catch neither range check fires
                // and the box keeps the restored stored value.
                num = Convert.ToInt32(tboxMax.Text.Trim());
            }
            catch
            {
                ErenLib.Util.Beep();

                tboxMax.Text = defValue.ToString();
                Common.MsgBox.Information("【取值范围】0~1000", null);
            }

            if(num < 0)
            {
                tboxMax.Text = "0";
                ErenLib.Util.Beep();
            }

            if(num > 1000)
            {
                tboxMax.Text = "1000";
                ErenLib.Util.Beep();
            }
        }
    }
}
