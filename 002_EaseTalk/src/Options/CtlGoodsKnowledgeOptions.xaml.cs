/*
 * Binds one checkbox to Params.IsShowGoodsKnowledgeWhenBuyerTalkIt. InitUI copies the stored flag
 * into cboxShowKn, Save writes the checkbox state back, and RestoreDefault sets the flag to
 * Params.IsShowGoodsKnowledgeWhenBuyerTalkItDefault. The seller argument is taken to match the
 * IOptions members but is not used, so the setting is the same for every seller.
 */
using System.Windows;
using System.Windows.Controls;
using EaseTalk.Common;

namespace EaseTalk.Options
{
    /// <summary>
    /// CtlGoodsKnowledgeOptions.xaml 的交互逻辑
    /// </summary>
    public partial class CtlGoodsKnowledgeOptions : UserControl, IOptions
    {
        /// <summary>
        /// ctor
        /// </summary>
        public CtlGoodsKnowledgeOptions(string seller)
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
                return OptionEnum.GoodsKnowledge;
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
            cboxShowKn.IsChecked = Params.IsShowGoodsKnowledgeWhenBuyerTalkIt;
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
            // Only the stored flag changes here; cboxShowKn shows the new value when InitUI next
            // runs.
            Params.IsShowGoodsKnowledgeWhenBuyerTalkIt = Params.IsShowGoodsKnowledgeWhenBuyerTalkItDefault;
        }

        /// <summary>
        /// 保存参数
        /// </summary>
        public void Save(string seller)
        {
            // A null IsChecked state is saved as false.
            Params.IsShowGoodsKnowledgeWhenBuyerTalkIt= cboxShowKn.IsChecked == true ? true : false;
        }
    }
}
