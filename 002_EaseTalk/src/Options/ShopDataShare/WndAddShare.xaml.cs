/*
 * A WPF dialog for picking which detected shop nicks to add as shares under a Qianniu main
 * account. Open checks the main nick and requires an auth record for it. It then gathers the
 * detected sub nicks, drops those belonging to that main account, and shows one checkbox per
 * remaining nick. When the window closes, the callback receives the set that the OK handler
 * filled, which stays empty on any other way of closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.Windows;
using EaseTalkClientServerShare;

namespace EaseTalk.Options.ShopDataShare
{
    /// <summary>
    /// WndAddShare.xaml 的交互逻辑
    /// </summary>
    public partial class WndAddShare : EtWindow
    {
        #region 成员
        /// <summary>
        /// 管控的千牛主账号
        /// </summary>
        string _wwMainNick;
        /// <summary>
        /// 勾选要添加的店铺名称
        /// </summary>
        HashSet<string> _addedShops = new HashSet<string>();
        #endregion
        #region 构造方法
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="tbMainNick">管控的淘宝主账号</param>
        /// <param name="dtnicks">详情页检测到的昵称</param>
        public WndAddShare(string tbMainNick, HashSet<string> dtnicks) : base()
        {
            InitializeComponent();
            _wwMainNick = tbMainNick;
            tblkDesc.Text = string.Format("说明：\r\n您操作的千牛{0}子账号同时已安装多个宝贝详情页插\r\n" +
                "插件，但↓当前主账号需要认证的店铺仅托管一个店铺，请手动选择一个要添加的店铺：", tbMainNick);
            foreach (var str in dtnicks)
            {
                var newcb = new CheckBox
                {
                    Margin = new Thickness(10, 5, 10, 5),
                    Tag = str,
                    Content = str,
                };
                // Only Checked is handled, so unchecking a box never shows the risk prompt.
                newcb.Checked += OnAddCBClicked;
                wrapPanel.Children.Add(newcb);
            }
        }
        #endregion
        #region 公共方法
        /// <summary>
        /// 打开选择添加的店铺名称窗口
        /// </summary>
        /// <param name="tbMainNick">管控的千牛设备的淘宝主账号nick</param>
        /// <param name="owner">父窗口</param>
        /// <param name="callback">选择添加的店铺名称时的回调</param>
        public static void Open(string tbMainNick, Window owner, Action<HashSet<string>> callback)
        {
            EaseTalkClientServerShare.TbNickHelper.AssertMainNick(tbMainNick);
            // Without an auth record the dialog is not shown at all; the user is sent to the
            // authorization step for the main part of the nick instead.
            if (QnHelper.Auth.HasAuthRecord(tbMainNick))//授权记录中已有此千牛账号记录
            {
                var dtnicks = QnHelper.Detected.GetDetectedSubNicks();
                CorrentDtNicks(dtnicks, tbMainNick);
                // When filtering leaves nothing to offer, the method warns and returns before any
                // window exists, so the callback is never invoked.
                if (dtnicks.Count == 0)//授权账号管理中没有找到要操作的子账号
                {
                    MsgBox.Warning(string.Format("请先在千牛客户端登录「{0}」设备的" +
                        "子账号再进一步操作。", tbMainNick, EaseTalk.Help.HelpManager.SuperAccount.SetSuperAccountUrl));
                    return;
                }
                var wnd = OpenNewWithEtWndHelper(() => new WndAddShare(tbMainNick, dtnicks), tbMainNick, owner);
                // Closed fires for OK, Cancel and the title-bar close alike; only OK fills
                // _addedShops, so every other path hands the callback an empty set.
                wnd.Closed += (o, args) => callback(wnd._addedShops);
            }
            else
                QnHelper.Auth.GoOperate(TbNickHelper.GetMainPart(tbMainNick), "第1步：请前往设置千牛主账号授权界面授权");
        }
        /// <summary>
        /// 移除无用的nick
        /// </summary>
        /// <param name="dtnicks"></param>
        /// <param name="tbMainNick"></param>
        private static void CorrentDtNicks(HashSet<string> dtnicks, string tbMainNick)
        {
            // Removes the main nick itself, then every nick whose GetMainNick result equals it, so
            // only nicks under other main accounts stay selectable.
            dtnicks.Remove(tbMainNick);
            dtnicks.RemoveWhere(r => r.GetMainNick() == tbMainNick);
        }
        #endregion
        #region 事件处理
        /// <summary>
        /// 确认操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOKClicked(object sender, RoutedEventArgs e)
        {
            // The set is rebuilt from the boxes checked at the moment of confirming; each box's
            // Tag carries the nick it was created for.
            _addedShops.Clear();
            foreach (var child in wrapPanel.Children)
            {
                if (child is CheckBox cb && cb.IsChecked == true)
                {
                    _addedShops.Add(cb.Tag as string);
                }
            }
            Close();
        }
        /// <summary>
        /// 取消操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            _addedShops.Clear();
            Close();
        }
        /// <summary>
        /// 检测到的店铺改变时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAddCBClicked(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            var shopName = cb.Tag as string;
            var mainNick = shopName.GetMainNick();
            // A nick that is its own main nick needs no warning; only a nick that differs from its
            // main nick triggers the prompt.
            if (mainNick != shopName)
            {
                var msg = string.Format("操作提示：\r\n你选择的子账号{0}存在店铺授权风险。\r\n请登录千牛子账号严格" +
                    "按照「使用教程 - ⑥店铺授权」进行操作，以免遗漏相关操作步骤。", shopName, mainNick);
                // If the warning is not confirmed, the box is unchecked again, which does not
                // re-enter this handler because only Checked is subscribed.
                MsgBox.Warning(msg, ok => { if (!ok) cb.IsChecked = false; });
            }
        }
        #endregion
    }
}
