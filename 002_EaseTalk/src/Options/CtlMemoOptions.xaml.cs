/*
 * Shows and edits the memo settings of one seller in a WPF options panel. The settings are read
 * and written through the static helpers of Params.Memo, imported with using static. The
 * constructor stores the seller and calls InitUI, which loads each stored value into the radio
 * buttons, check box and text box. Save reads the controls back and stores them under the seller
 * passed in. RestoreDefault writes fixed defaults and then calls InitUI again.
 */
using System;
using System.Windows.Controls;
using EaseTalk.Help;
using ErenLib;
using static EaseTalk.Common.Params.Memo;
using EaseTalk.Common;

namespace EaseTalk.Options
{
    /// <summary>
    /// CtlMemoOptions.xaml 的交互逻辑
    /// </summary>
    public partial class CtlMemoOptions : UserControl, IOptions
    {
        /// <summary>
        /// Seller key that InitUI and RestoreDefault read and write settings under. Save uses its
        /// own seller argument instead.
        /// </summary>
        private string _seller;

        public CtlMemoOptions(string seller)
        {
            InitializeComponent();

            InitUI(seller);
        }

        public void InitUI(string seller)
        {
            _seller = seller;
            gboxFlag.Header = $"为“{_seller}”添加备注旗帜：";  // 旗帜
            tboxSellerCode.Watermark = $"请输入{_seller}对方真实旺旺账号昵称"; // 买家真实账号

            ErenLib.Util.Assert(!string.IsNullOrEmpty(_seller), "", "卖家名为空，无法正确初始化UI");

            // Any stored append type other than After or Before, Replace included, checks the
            // replace button.
            switch (GetAppendType(_seller))
            {
                case AppendTypeEnum.After:
                    rbAppendAfter.IsChecked = true;
                    break;
                case AppendTypeEnum.Before:
                    rbAppendBefore.IsChecked = true;
                    break;
                default:
                    rbReplace.IsChecked = true;
                    break;
            }

            // Each helper called with only the seller returns the stored value. The two-argument
            // overloads used in Save and RestoreDefault store one.
            tboxSellerCode.Text = SellerCode(_seller);
            cbAppendTime.IsChecked = AppendTime(_seller);

            if (AppendTag(_seller))
            {
                rbTagAppendBefore.IsChecked = true;
            }
            else
            {
                rbTagAppendAfter.IsChecked = true;
            }

            // A stored flag from 1 to 5 checks the matching button. Zero and any other value check
            // rbFlag0, so a stored 7 shows flag 0 and the next Save writes 0.
            switch (MemoFlag(_seller))
            {
                case 1:
                    rbFlag1.IsChecked = true;
                    break;
                case 2:
                    rbFlag2.IsChecked = true;
                    break;
                case 3:
                    rbFlag3.IsChecked = true;
                    break;
                case 4:
                    rbFlag4.IsChecked = true;
                    break;
                case 5:
                    rbFlag5.IsChecked = true;
                    break;
                default:
                    rbFlag0.IsChecked = true;
                    break;
            }

            // 上传设置
            if (UploadMulti(_seller))
            {
                rbUploadMulti.IsChecked = true;
            }
            else
            {
                rbUploadOne.IsChecked = true;
            }
        }

        public OptionEnum OptionType => OptionEnum.Memo;

        public HelpData GetHelpData()
        {
            throw new NotImplementedException();
        }


        public void NavHelp()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Defaults are: append time on, upload multi on, tag appended after, replace mode, flag 0,
        /// and a seller code from ToCnCode. The flag and code are written only when the seller is
        /// not empty. The final InitUI makes the controls show what was written.
        /// </summary>
        public void RestoreDefault()
        {
            AppendTime(_seller, true);
            UploadMulti(_seller, true);
            AppendTag(_seller, false);

            SetAppendType(AppendTypeEnum.Replace, _seller);

            if (!string.IsNullOrEmpty(_seller))
            {
                SaveFlag(_seller, 0);
                SellerCode(_seller, ToCnCode(_seller));
            }

            InitUI(_seller);
        }

        /// <summary>
        /// Append type comes from whichever of before or after is checked, and is otherwise
        /// Replace.
        /// </summary>
        public void Save(string seller)
        {
            AppendTypeEnum appendType = AppendTypeEnum.After;
            if (rbAppendBefore.IsChecked == true)
            {
                appendType = AppendTypeEnum.Before;
            }
            else if (rbAppendAfter.IsChecked == true)
            {
                appendType = AppendTypeEnum.After;
            }
            else
            {
                appendType = AppendTypeEnum.Replace;
            }

            SetAppendType(appendType, seller);

            // Trimming keeps surrounding whitespace out of the stored code.
            SellerCode(seller, tboxSellerCode.Text.Trim());
            AppendTime(seller, cbAppendTime.IsChecked == true);
            // True means tag before, which is how InitUI reads it back.
            AppendTag(seller, rbTagAppendBefore.IsChecked == true);
            SaveFlag(seller, FlagResult());

            UploadMulti(seller, rbUploadMulti.IsChecked == true);
        }


        /// <summary>
        /// Returns the number of the first checked button among rbFlag1 to rbFlag5, or 0 when none
        /// of them is checked. It is the reverse of the flag switch in InitUI.
        /// </summary>
        int FlagResult()
        {
            int r = 0;
            if (rbFlag1.IsChecked == true)
            {
                r = 1;
            }
            else if (rbFlag2.IsChecked == true)
            {
                r = 2;
            }
            else if (rbFlag3.IsChecked == true)
            {
                r = 3;
            }
            else if (rbFlag4.IsChecked == true)
            {
                r = 4;
            }
            else if (rbFlag5.IsChecked == true)
            {
                r = 5;
            }

            return r;
        }
    }
}
