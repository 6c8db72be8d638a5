/*
 * Shows and edits one seller's logistics preferences: its favourite carriers, whether only
 * favourites are shown, and the alert keywords. InitUI loads the stored values from LogisPartner
 * and Params.Logis into the controls. Save writes the keywords and the favourites-only flag for
 * the seller it is given. RestoreDefault writes default values and then reloads them through
 * InitUI. The favourite list is not written here; it is edited in its own dialog and read again
 * afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using ErenLib.Wpf.Extensions;
using EaseTalk.AssistWindow.Widget.Right.Logis.Data;
using EaseTalk.Help;
using EaseTalk.Options.Logis;
using EaseTalk.Common;

namespace EaseTalk.Options
{
    /// <summary>
    /// 物流模块偏好设置
    /// </summary>
    public partial class CtlLogisOptions : UserControl, IOptions
    {
        private string _seller;

        public CtlLogisOptions(string a)
        {
            InitializeComponent();
            InitUI(a);
        }

        public void InitUI(string seller)
        {
            _seller = seller;

            //常用公司csv字符串
            tboxFavoriteCompanies.Text = LogisPartner.GetMyPartnerCsv(_seller);

            //偏好
            if (Params.Logis.IsOnlyShowMyPartner(_seller))
            {
                // Both radio buttons are set together, so exactly one of them shows as checked
                // after loading.
                radOnlyShowFavorite.IsChecked = true;
                radShowAllLogis.IsChecked = false;
            }
            else
            {
                radOnlyShowFavorite.IsChecked = false;
                radShowAllLogis.IsChecked = true;
            }

            //提醒关键词
            tboxAlertKeywords.Text = Params.Logis.GetAlertKeywords(_seller);
        }

        /// <summary>
        /// 模块项
        /// </summary>
        public OptionEnum OptionType
        {
            get { return OptionEnum.Logis; }
        }

        public HelpData GetHelpData()
        {
            throw new System.NotImplementedException();
        }

        public void NavHelp()
        {
            throw new System.NotImplementedException();
        }

        public void RestoreDefault()
        {
            Params.Logis.SetAlertKeywords(_seller, "色,女,裸,乳,尻,尿,乚,穴,臀,屁,粪,阴,阳,骚");//给个默认
            //默认是全部展示
            Params.Logis.SetOnlyShowMyPartner(_seller, false);
            // Reloading puts the defaults just stored back into the controls.
            InitUI(_seller);
        }

        public void Save(string seller)
        {
            // Uses the seller passed in, not _seller, and stores the keyword text with leading and
            // trailing whitespace removed.
            Params.Logis.SetAlertKeywords(seller, tboxAlertKeywords.Text.Trim());
            // IsChecked is a nullable bool, so comparing it with true turns an unset state into
            // false.
            Params.Logis.SetOnlyShowMyPartner(seller, radOnlyShowFavorite.IsChecked == true);
        }

        private void BtnEditFavoriteCompanies_Click(object sender, RoutedEventArgs e)
        {
            // The favourites are read again after the dialog call, so the text box shows any edits
            // made in the dialog.
            WndFavoriteLogisSetting.MyShowDialog(this.xFindParentWindow(), _seller);
            //配置好后在展示上
            tboxFavoriteCompanies.Text = LogisPartner.GetMyPartnerCsv(_seller);
        }

        private void BtnEditLogisFee_Click(object sender, RoutedEventArgs e)
        {
            WndLogisFeeSetting.MyShowDialog(this.xFindParentWindow(), _seller);
        }
    }
}
