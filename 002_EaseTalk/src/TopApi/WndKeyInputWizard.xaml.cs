/*
 * Window that guides a seller through pasting a session key and checks it as it is typed. The
 * constructor reduces the nick to its main part, asks the server whether a key is already stored,
 * and probes any local key, remembering whether it was OK at start. Text changes are debounced,
 * then NowShowKeyState builds a key, probes it and stores it through TopKeyManager.SetKey only
 * when it tests OK. On close, a change from not OK to OK brings an upgrade warning and a version
 * check. ShowSafe opens the window and, on Closed, passes the result to the caller and refreshes
 * matching assist panels.
 */
using ErenLib.Misc;
using ErenLib.Wpf.Extensions;
using EaseTalk.Common;
using EaseTalk.Common.Windows;
using EaseTalk.Net.Api;
using EaseTalk.Version;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EaseTalkClientServerShare;
using EaseTalk.AssistWindow;
using EaseTalk.AssistWindow.Widget;
using EaseTalk.Help;
using System.Runtime.CompilerServices;

namespace EaseTalk.TopApi
{
    /// <summary>
    /// WndKeyInputWizard.xaml 的交互逻辑
    /// </summary>
    public partial class WndKeyInputWizard : EtWindow
    {
        #region 字段属性

        private string _mainNick;
        private bool _isSskOkOnStart = false;
        private bool _hasSskOnServer = false;
        private bool _isTextChanged = false;
        private bool _isSskOk = false;

        #endregion 字段属性

        #region 构造析构

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WndKeyInputWizard(string mainNick)
        {
            InitializeComponent();

            mainNick = TbNickHelper.GetMainPart(mainNick);
            // Comparing with true treats a null answer the same as no stored key.
            _hasSskOnServer = DownCommandApi.GET_SSK_Exists(mainNick) == true;
            _mainNick = mainNick;
            tblkStep1.Text = "";
            Hyperlink hyNeedSeller = tblkStep1.xAppendHyperlink($@"1、请以卖家【<Run x:Name=""runNick""></Run>】身份登录达摩盘（数据银行）：");
            runNick.Text = mainNick;

            var url = TbNickHelper.Escape.GetTaobaoUrlString(mainNick);
            hyNeedSeller.Click += (a, b) => ErenLib.Util.Nav("http://126.taobao.com/dashboard/index.htm");
            var k = TopKeyManager.GetTopKey(mainNick);
            // With no existing key, k is null and the comparison gives false.
            _isSskOkOnStart = k?.TestSskAndSave() == SskStatusEnum.Ok;
            if (_hasSskOnServer)
            {
                tbkExist.Visibility = Visibility.Visible;
                spnStep1And2.Visibility = Visibility.Collapsed;
            }
            else
            {
                tbkExist.Visibility = Visibility.Collapsed;
                spnStep1And2.Visibility = Visibility.Visible;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DoCloseTip(true);
        }

        #endregion 构造析构

        #region 方法

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoCloseTip(bool showTip)
        {
            // Only a change from not OK at start to OK now triggers the warning; in that case this
            // method does not call Close even when showTip is true.
            if (!_isSskOkOnStart && _isSskOk)
            {
                string msg = "现在需要升级客户端版本，否则无法读取客户花名、姓名等信息。";
                MsgBox.ShowWarning(msg, app: this);
                ClientUpdater.CheckNewVersionAsync();
            }
            else
            {
                if (showTip)
                    Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EtTipBox(string tip)
        {
            // Null or empty text hides the tip block instead of showing it empty.
            if (string.IsNullOrEmpty(tip))
            {
                tblkTip.Visibility = Visibility.Collapsed;
            }
            else
            {
                tblkTip.Text = tip;
                tblkTip.Visibility = Visibility.Visible;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SafeShowInNeed(string mainNick, Action<bool> onClosed = null)
        {
            var k = TopKeyManager.GetTopKey(mainNick);
            // When the current key already tests OK, the window still opens, but only from the
            // message box callback, and whatever the user answered.
            if (k?.TestSskAndSave() == SskStatusEnum.Ok)
            {
                MsgBox.ShowWarning("天猫（淘宝）授权密钥已经配置，【测试】状态正常。仅当升级到新版本时，需要【重新配置】，以便获取新密程序运行。", (b) => ShowSafe(mainNick, onClosed));
            }
            else
            {
                ShowSafe(mainNick, onClosed);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowSafe(string mainNick, Action<bool> onClosed)
        {
            // Without a nick, no window opens and the caller is told false at once.
            if (string.IsNullOrEmpty(mainNick))
            {
                onClosed?.Invoke(false);
                return;
            }
            var wnd = EtWindow.ShowSameShopOneInstance(mainNick, () => new WndKeyInputWizard(mainNick), null);
            wnd.Closed += (a, b) =>
            {
                // _isSskOk holds the outcome of the last check made in the window, so the caller
                // learns whether a working key was entered.
                onClosed?.Invoke(wnd._isSskOk);
                if (wnd._isSskOk)
                {
                    wnd.RefreshRightPanelIfNeed();
                    BottomPanel.BeantyTip_DelayShowOnceByNick(mainNick);
                }
                else
                {
                    BottomPanel.BeantyTip_DelayShowOnceByNick_OnClose(mainNick);
                }
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshRightPanelIfNeed()
        {
            // A failure while refreshing assist windows is logged and not rethrown, so it cannot
            // escape the Closed handler.
            try
            {
                foreach (var assist in WndAssist.Assists)
                {
                    if (assist.Desk.SellerMainNick == _mainNick) // 【重新配置】此卖家有旺旺窗口正要刷新
                    {
                        assist.ctlRightPanel.RefreshAfterUpdateSsk();
                    }
                }
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex);
            }
        }

        private void btnHelpAndUpdate_Click(object sender, RoutedEventArgs e)
        {
            EaseTalk.Help.HelpManager.OpenHelp(HelpHtmlNames.settingKey_Key);
        }
        #endregion 方法

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The flag lets a scheduled callback act only if text changed since the last check, so
            // several pending callbacks collapse into one check.
            _isTextChanged = true;
            EtTipBox(@"正在读取状态 ...");
            ErenLib.Misc.DelayCaller.CallAfterDelayInUIThread(DoAfterDelay, 500); // 避免反复检测
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoAfterDelay()
        {
            if (_isTextChanged)
            {
                _isTextChanged = false;
                NowShowKeyState();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NowShowKeyState()
        {
            // Cleared first so that empty or failing text leaves the window reporting no working
            // key on close.
            _isSskOk = false;
            string sskText = tbox.Text.Trim();
            if (string.IsNullOrEmpty(sskText))
            {
                EtTipBox(null);
                return;
            }
            string tip = "天猫（淘宝）授权密钥：";
            // A null key from CreateTopKey fails the comparison below and is shown as invalid.
            TopKey k = TopKeyManager.CreateTopKey(_mainNick, sskText);
            if (k?.TestSskAndSave() != SskStatusEnum.Ok)
            {
                tip = $"无效的来自 [{_mainNick}] 的天猫（淘宝）授权密钥格式";
                spnTip.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Only a key that tested OK replaces the stored key for this seller.
                TopKeyManager.SetKey(_mainNick, k);
                spnTip.Visibility = Visibility.Visible;
                _isSskOk = true;
            }
            EtTipBox(tip);
        }

        private void EtWindow_Closed(object sender, EventArgs e)
        {
            // Runs after the window is gone, so only the upgrade warning path has any effect here.
            DoCloseTip(false);
        }

        private void tbkExist_Click(object sender, RoutedEventArgs e)
        {
            // Reveals the steps while leaving the existing-key notice visible.
            spnStep1And2.Visibility = Visibility.Visible;
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            EaseTalk.Help.HelpManager.OpenHelp(HelpHtmlNames.settingKey_GetSsk);
        }
    }

}
