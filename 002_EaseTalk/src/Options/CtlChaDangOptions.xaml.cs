/*
 * Lets the user choose between two radio buttons bound to Params.ChaDang.UseQnWorkbench. InitUI
 * copies the stored flag into the buttons, and Save writes the rbtQn state back. RestoreDefault
 * sets the flag to true and then reruns InitUI so the buttons match.
 */
using System.Windows;
using System.Windows.Controls;
using EaseTalk.Common;

namespace EaseTalk.Options
{
    /// <summary>
    /// CtlChaDangOptions.xaml 的交互逻辑
    /// </summary>
    public partial class CtlChaDangOptions : UserControl, IOptions
    {
        /// <summary>
        /// 当前卖家
        /// </summary>
        private string _seller;


        /// <summary>
        /// ctor
        /// </summary>
        public CtlChaDangOptions(string seller)
        {
            InitializeComponent();

            // The constructor hands off to InitUI, so the buttons show the stored flag as soon as
            // the control exists; InitializeComponent must run first because it creates rbtQn and
            // rbtDef.
            InitUI(seller);
        }

        /// <summary>
        /// 本配置项的种类
        /// </summary>
        public OptionEnum OptionType
        {
            get
            {
                return OptionEnum.ChaDang;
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
            if (Params.ChaDang.UseQnWorkbench)
            {
                rbtQn.IsChecked = true;
            }
            else
            {
                rbtDef.IsChecked = true;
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
            Params.ChaDang.UseQnWorkbench = true;
            InitUI(_seller);
        }

        /// <summary>
        /// 保存参数
        /// </summary>
        public void Save(string seller)
        {
            // IsChecked is a nullable bool, so a null state is saved as false, the same as
            // choosing rbtDef.
            Params.ChaDang.UseQnWorkbench = rbtQn.IsChecked == true ? true : false;
        }
    }
}
