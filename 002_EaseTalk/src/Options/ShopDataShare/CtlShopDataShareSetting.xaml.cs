/*
 * Shows the detected main shop accounts as a tree, grouped by the shared main nick that each one's
 * pub db account resolves to, and lets the user change those groupings. Each top-level item
 * carries a link that opens a picker to add shops to that nick's shared account. Each child
 * carries a link that points the shop's pub db account back at one converted from its own nick.
 * Both links check access, apply the change, call DbSyner.SetupWatch(false), refresh the tree and
 * then offer a client update check. Save, RestoreDefault and NavHelp do nothing, since changes
 * apply at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.Db;
using EaseTalk.Version;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Wpf;
using ErenLib.Wpf.Extensions;


namespace EaseTalk.Options.ShopDataShare
{
    /// <summary>
    /// CtlShopDataShareSetting.xaml 的交互逻辑
    /// </summary>
    public partial class CtlShopDataShareSetting : UserControl, IOptions
    {
        /// <summary>
        /// Holds the seller given to InitUI, so a successful transfer can rebuild the tree with the
        /// same value.
        /// </summary>
        string _seller;
        public CtlShopDataShareSetting(string seller)
        {
            InitializeComponent();
            InitUI(seller);
        }

        public OptionEnum OptionType => OptionEnum.ShopDataShare;

        public void InitUI(string seller)
        {
            _seller = seller;
            tvMain.Items.Clear();
            string[] accounts = QnHelper.Detected.AllDetectedAccounts();
            HashSet<string> mainNickLst = EaseTalkClientServerShare.TbNickHelper.GetMainAccounts(accounts);
            // Groups each main account by its shared main nick. For example, if A and B both
            // resolve to A and C resolves to C, the result is A with [A, B] and C with [C].
            Dictionary<string, List<string>> data = new Dictionary<string, List<string>>();
            foreach (string itm in mainNickLst.xSafeForEach())
            {
                string acc = itm.ToPubDbAccountThatReferTo();
                string mn = EaseTalkClientServerShare.TbNickHelper.GetWwMainNickFromPubDbAccount(acc);
                if (!data.ContainsKey(mn))
                {
                    data[mn] = new List<string>();
                }

                data[mn].Add(itm);
            }

            foreach (KeyValuePair<string, List<string>> kv in data)
            {
                TreeViewItem masterItm = TryAddWwMainNickItm(kv.Key);
                foreach (string itm in kv.Value)
                {
                    // The group's own nick is already the parent item, so it is skipped here to
                    // avoid listing it as its own child. A group whose key is not among its
                    // members gets a parent with no children.
                    if (itm != kv.Key)
                    {
                        TryAddChildrenMainNickItm(itm, masterItm);
                    }
                }
            }

            // The lambda always returns true, so every item is visited and expanded.
            tvMain.xTraverse(itm =>
            {
                itm.IsExpanded = true;
                return true;
            });
            string log = LangHelper.GetAppText(131122);
            log = LangHelper.GetAppText(131236);
            tbkTip.Text = log;
        }

        TreeViewItem TryAddWwMainNickItm(string a)
        {
            TextBlock tb = TextBlockEx.Create(LangHelper.GetAppText(131292), a);
            // The handler reads the nick back from the link's Tag.
            Hyperlink link = HyperLinkEx.Create(LangHelper.GetAppText(131308), HyperLinkCcCt1_RequestNavigate, a);
            tb.xAppendLinksToTextBlock(link);
            return tvMain.xAppend(tb, a);
        }

        void HyperLinkCcCt_RequestNavigate(object sender, RoutedEventArgs e)
        {
            string uri = (sender as Hyperlink).Tag as string;
            // Access is needed both to the shop and to the account it currently inherits. A denial
            // names whichever of the two failed.
            if (QnHelper.Auth.IsURAuthedForOPPath(uri))
            {
                string act = AccountHelper.GetHeredPubDbAccount(uri);
                if (QnHelper.Auth.IsURAuthedForOPPath(act))
                {
                    AccountHelper.SetPubDbAccount(uri, EaseTalkClientServerShare.TbNickHelper.ConvertNickToPubDbAccount(uri));
                    DbSyner.SetupWatch(false);
                    // The item is removed and re-added at the top level, because the shop now
                    // forms its own group.
                    DelWwMainNickItm(uri);
                    TryAddWwMainNickItm(uri);
                    NotifyTransferSucceed();
                }
                else
                {
                    QnHelper.Auth.NotifyAccessOprtDenied(act, LangHelper.GetAppText(131320));
                }
            }
            else
            {
                QnHelper.Auth.NotifyAccessOprtDenied(uri, LangHelper.GetAppText(131320));
            }
        }

        void HyperLinkCcCt1_RequestNavigate(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            string masterNick = hyperlink.Tag as string;
            WndAddShare.Open(masterNick, this.xFindParentWindow(), subordinateNicks =>
            {
                // An empty selection sends nothing to the server.
                if (subordinateNicks.Count == 0) return;
                string masterPnAcc = masterNick.ToPubDbAccountThatReferTo();
                // Sends the chosen shops as the master's members. Every other detected main
                // account goes in OtherMainNicks.
                var payload = new EaseTalkClientServerShare.Entity.Api.ModifyPubDbAccountUploadEntity()
                {
                    PubDbAccount = masterPnAcc,
                    TbMainNicks = subordinateNicks.ToArray(),
                    OtherMainNicks = QnHelper.Detected.AllDetectedMainAccounts().Except(subordinateNicks).ToArray()
                };
                string errInfo = EaseTalk.Net.Api.ModifyPubDbAccountApi.Transfer(payload);
                // A null or empty result means success (Transfer has then recorded the chosen
                // shops on the shared account). Any other text is shown as the error.
                if (string.IsNullOrEmpty(errInfo))
                {
                    DbSyner.SetupWatch(false);
                    // The whole tree is rebuilt, because the transfer can move shops between
                    // several groups at once.
                    InitUI(_seller);
                    NotifyTransferSucceed();
                }
                else
                {
                    MsgBox.Error(errInfo);
                }
            });
        }

        void NotifyTransferSucceed()
        {
            // The update check runs only if the user confirms the message.
            MsgBox.Info(LangHelper.GetAppText(131336), isok =>
            {
                if (isok)
                {
                    ClientUpdater.Check();
                }
            });
        }

        void TryAddChildrenMainNickItm(string a, TreeViewItem b)
        {
            TextBlock tb = TextBlockEx.Create(LangHelper.GetAppText(131292), a);
            Hyperlink link = HyperLinkEx.Create(LangHelper.GetAppText(131404), HyperLinkCcCt_RequestNavigate, a);
            tb.xAppendLinksToTextBlock(link);
            b.xAppend(tb, a);
        }

        void DelWwMainNickItm(string n)
        {
            TreeViewItem w = GetTreeViewItemByVal(n);
            w.xRemoveFromParent();
        }

        TreeViewItem GetTreeViewItemByVal(string n)
        {
            TreeViewItem rtItem = null;
            // Returns false at the first item whose Tag equals n, so the traversal can stop there.
            // With no match, the result stays null.
            tvMain.xTraverse(itm =>
            {
                bool rd = true;
                string v = itm.Tag as string;
                if (v == n)
                {
                    rtItem = itm;
                    rd = false;
                }

                return rd;
            });
            return rtItem;
        }

        public EaseTalk.Help.HelpData GetHelpData()
        {
            return new EaseTalk.Help.HelpData
            {
                MainHelpKey = LangHelper.GetAppText(131416),
                SubHelps = new List<EaseTalk.Help.SubHelpItem>
                {
                    new EaseTalk.Help.SubHelpItem
                    {
                        Title = LangHelper.GetAppText(131446),
                        SubHelpKey = LangHelper.GetAppText(131468)
                    },
                    new EaseTalk.Help.SubHelpItem
                    {
                        Title = LangHelper.GetAppText(131482),
                        SubHelpKey = LangHelper.GetAppText(131504)
                    }
                }
            };
        }

        /// <summary>
        /// Empty, because the link handlers apply share changes as soon as they succeed and leave
        /// nothing pending.
        /// </summary>
        public void Save(string seller)
        {
        }

        public void RestoreDefault()
        {
        }

        public void NavHelp()
        {
        }
    }
}
