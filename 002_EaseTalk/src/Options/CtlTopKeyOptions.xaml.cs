/*
 * Shows a masked form of the web topkey stored for a seller's main account and lets the user copy
 * the full key. InitUI reduces the seller nick to its main part and fetches that account's key
 * from TopKeyManager. The copy button is visible only when such a key exists. The Set button opens
 * an input wizard whose callback reloads the display. Copying first checks the key and tests it
 * live before the key goes to the clipboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EaseTalk.Common;
using EaseTalk.Help;
using EaseTalk.TopApi;

namespace EaseTalk.Options
{
    /// <summary>
    /// CtlTopKey.xaml 的交互逻辑
    /// </summary>
    public partial class CtlTopKeyOptions : UserControl, IOptions
    {
        public OptionEnum OptionType { get { return OptionEnum.TopKey; } }

        private string _seller;
        private string _sellerMain;

        public CtlTopKeyOptions(string a)
        {
            InitializeComponent();
            InitUI(a);
        }

        private void btnSet_Click(object sender,RoutedEventArgs e)
        {
            TopKeyManager.ShowSskInputWizard(_seller, ok => InitUI(_seller));
        }

        public void Save(string seller)
        {
            
        }

        public void RestoreDefault()
        {
            
        }

        public void NavHelp()
        {
            throw new NotImplementedException();
        }

        public HelpData GetHelpData()
        {
            throw new NotImplementedException();
        }

        public void InitUI(string seller)
        {
            _seller = seller;
            _sellerMain = EaseTalkClientServerShare.TbNickHelper.GetMainPart(seller);

            var topKey= TopKeyManager.GetTopKey(_sellerMain);
            // Keys of 20 characters or fewer count as absent. For example, a 128-character key
            // shows its characters at indexes 10 through 117 (108 characters) between the marker
            // strings.
            if (topKey != null && topKey.Ssk.Text.Length > 20)
            {
                //显示128位topkey的中间部分                           
                tbkKey.Text = "======" + topKey.Ssk.Text.Substring(10, topKey.Ssk.Text.Length - 20) + "======";
                btnCopy.Visibility = Visibility.Visible;
            }
            else
            {
                tbkKey.Text = "当前无web版topkey";
                btnCopy.Visibility = Visibility.Collapsed;
            }            
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (TopKeyManager.CheckKey(_seller, true))
            {
                var topKey = TopKeyManager.GetTopKey(_sellerMain);
                //用户手动点击时测试topkey是否可用
                if (topKey.TestSskAndSave(true) == SskStatusEnum.Ok)
                {
                    // The clipboard gets the full key, not the masked text shown.
                    Clipboard.SetDataObject(topKey.Ssk.Text);
                    MsgBox.Show(_sellerMain + "的web版topkey复制成功，该topkey需要在两小时内使用！");
                }
            }
        }
    }
}
