/*
 * Lets the user set a global hot key for each of several operations by typing a key combination
 * into that operation's text box. The static HotKeyTip helper owns a single TextBlock and shows
 * guidance or errors in it. DealwithKeys checks each key press, registers the combination through
 * HotKeyHelper, saves it in Params.HotKey and records the result as an HkTag in the box's Tag.
 * OperKeyUp then replaces half-typed text with the stored key. InitUI must run before
 * RestoreDefault, because it sets the seller ID that RestoreDefault reuses to redraw the boxes.
 */
namespace EaseTalk.Options.HotKey
{
    using EaseTalk.Common;
    using System;
    using System.ComponentModel;
    using System.Media;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Keys = System.Windows.Forms.Keys;

    /// <summary>
    /// 添加快捷键设置
    /// </summary>
    public partial class CtlHotKeyOptions : UserControl, IOptions
    {
        #region - hot tip -
        /// <summary>
        /// 快捷键的设置提示
        /// </summary>
        class HotKeyTip
        {
            /// <summary>
            /// 默认文本
            /// </summary>
            static string _defTip = "点击设置 CRM 快捷键";

            /// <summary>
            /// 获得焦点按键时提示
            /// </summary>
            static string _focusTip = "请按下「Shift、Alt、Ctrl」+「A-Z、F1-F12」组合热键，按「Esc」键退出";

            /// <summary>
            /// 查询CRM 的快捷键提示
            /// </summary>
            static string _crmTip ="按组合热键，如：「Ctrl」+「F5」加上字母、数字、F1-F11键来设置快捷键";

            /// <summary>
            /// 键盘组合键提示
            /// </summary>
            static string _modifierTip = "组合快捷键，必需以「Shift、Alt、Ctrl」开头";

            /// <summary>
            /// 快捷键冲突提示
            /// </summary>
            static string _conflictTip = "快捷键冲突或设置失败：{0}";

            /// <summary>
            /// 键盘的按键提示
            /// </summary>
            static string _keyTip = "组合快捷键，加上字母、数字、F1-F12键";


            /// <summary>
            /// 快捷键文本框
            /// </summary>
            static TextBlock _lb = null;


            /// <summary>
            ///用于显示提示的文本框
            /// </summary>
            /// <param name="msg"></param>
            private static void ShowTip(string msg)
            {
                // A tip shown before Init is dropped here. The Clear methods below, however, read
                // _lb.Text directly.
                if (_lb != null)
                {
                    //提醒色：灰色提醒，红色错误
                    if (msg == _defTip || msg == _focusTip)
                    {
                        // Only the default and focus tips are neutral guidance; every other text,
                        // including an empty string, is shown in red as an error.
                        _lb.Foreground = Brushes.Gray;
                    }
                    else
                    {
                        _lb.Foreground = Brushes.Red;
                    }

                    _lb.Text = msg;
                }
            }


            /// <summary>
            /// 初始化快捷键用的提示文本框
            /// </summary>
            /// <param name="lb">提示＋快捷键的文本框</param>
            public static void Init(TextBlock lb)
            {
                _lb = lb;
            }

            public static void DefTip()
            {
                ShowTip(_defTip);
            }

            public static void FocusTip()
            {
                ShowTip(_focusTip);
            }

            public static void CrmTip()
            {
                ShowTip(_crmTip);
            }

            internal static void TipForModifer()
            {
                ShowTip(_modifierTip);
            }


            internal static void ClearTip()
            {
                // The text is blanked only while it still shows the modifier tip, so a conflict or
                // key tip set elsewhere is kept.
                if (_lb.Text == _modifierTip)
                    _lb.Text = "";
            }


            internal static void TipForKeys()
            {
                ShowTip(_keyTip);
            }

            internal static void ClearTipForKeys()
            {
                // Same rule as ClearTip: only the "add a normal key" tip is erased.
                if (_lb.Text == _keyTip)
                    _lb.Text = "";
            }

            internal static void ConflictTip(string key)
            {
                ShowTip(string.Format(_conflictTip, key));
            }


            internal static void ClearTipForKeyConflictTip()
            {
                // Passes an empty string, so the box is emptied and its foreground turns red for
                // the next message.
                ShowTip("");
            }
        }
        #endregion


        /// <summary>
        /// 组合键文本的结尾
        /// </summary>
        private const string KEY_SUFFIX = "<KEY_SUFFIX>";

        /// <summary>
        /// 当前配置所属的员工ID
        /// </summary>
        private string _seller;


        /// <summary>
        /// 当前配置类型
        /// </summary>
        public OptionEnum OptionType { get { return OptionEnum.HotKey; } }

        /// <summary>
        /// 添加快捷键设置
        /// </summary>
        public CtlHotKeyOptions(string seller)
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Skipped in the designer, where the static tip target and HotKeyHelper's stored
                // keys are not needed.
                HotKeyTip.Init(tbkTip); //初始化提示框

                InitUI(seller);
            }
        }

        #region - Hot Key Process -
        /// <summary>
        /// 处理快捷设置
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private void DealwithKeys(object a, KeyEventArgs b)
        {
            // Each key press starts from a blank tip; the checks below then set at most the last
            // tip that applies.
            HotKeyTip.ClearTipForKeyConflictTip(); //清除提示

            //防止按下 按键时弹框
            b.Handled = true;

            //热键操作
            HotKeyHelper.HotOp op = GetHotKeyOpType(a);

            //获取修改键,和一般按键
            string modifers = "";
            string keys = "";

            //根据热键，显示设置的热键
            string text = HotKeyHelper.GetLastHotKeyDesc(b, out modifers, out keys);

            //右键清除
            HkTag tag = null;

            //用户想清除快捷键
            if (text == HotKeyHelper.ZERO_KEY)
            {
                HotKeyTip.DefTip(); //提示
            }
            else
            {
                //按键是否有效标识
                bool valid = true;

                // With no Shift, Alt or Ctrl, only F1 to F12 may stand alone. For example, A on
                // its own shows the modifier tip and marks the key invalid, while F5 on its own
                // passes this check.
                if (modifers == "")
                {
                    if (b.Key < Key.F1 || b.Key > Key.F12)
                    {
                        HotKeyTip.TipForModifer(); //提示
                        valid = false;
                    }
                    else
                    {
                        HotKeyTip.ClearTip(); //清除
                    }
                }
                else
                {
                    HotKeyTip.ClearTip(); //清除
                }

                //不含一般按键
                if (keys == "")
                {
                    // This runs after the modifier check and ShowTip replaces the text, so when
                    // both checks fail the "add a normal key" tip is the one left on screen.
                    HotKeyTip.TipForKeys(); //提示
                    valid = false;
                }
                else
                {
                    HotKeyTip.ClearTipForKeys(); //清除
                }

                // An invalid combination is neither registered nor saved. The box still shows the
                // partial text with a null Tag, and OperKeyUp later puts the stored key back.
                if (valid)
                {
                    Keys outKey = b.ToWinFormsKeys();
                    
                    //注册快捷键,并保存
                    valid = HotKeyHelper.Register(outKey, op);
                    // Registration succeeds only when the system accepts the combination for this
                    // operation. The key is then saved at once, so no separate save step is
                    // needed.
                    if (valid)
                    {
                        //成功注册，保存数据
                        tag = new HkTag(op, false, outKey);
                        Params.HotKey.SaveHotKey(tag.Op, tag.IsClear, tag.Keys);
                    }
                    else
                    {
                        HotKeyTip.ConflictTip(text);

                        //快捷键提示冲突
                        SystemSounds.Exclamation.Play();

                        // A failed registration is turned into a clear, so the block below
                        // unregisters the operation and the box shows the empty-key text.
                        text = HotKeyHelper.ZERO_KEY;
                    }
                }
            }


            //清除快捷键
            if (text == HotKeyHelper.ZERO_KEY)
            {
                // A cleared entry is tagged with IsClear set. The Keys value is only filled in
                // because the constructor needs one.
                tag = new HkTag(op, true, Keys.BrowserFavorites);
                HotKeyHelper.UnReg(op);
            }

            //输入框显示
            TextBox tb = a as TextBox;
            // The sender is assumed to be one of the hot key text boxes; the Tag carries the last
            // result so the box holds both text and meaning.
            tb.Text = text;
            tb.Tag = tag;
        }

        /// <summary>
        /// 获取由哪个控件引发
        /// </summary>
        /// <param name="a"></param>
        private HotKeyHelper.HotOp GetHotKeyOpType(object a)
        {
            //当前是哪个操作
            HotKeyHelper.HotOp op = HotKeyHelper.HotOp.Unknown;
            TextBox tbox = a as TextBox;
            // Matches the sender by reference against each named box. Any other control yields
            // Unknown.
            if (tbox == tboxChajian) op = HotKeyHelper.HotOp.ChaJian;
            else if (tbox == tboxChaDan) op = HotKeyHelper.HotOp.ChaDan;
            else if (tbox == tboxChaLian) op = HotKeyHelper.HotOp.ChaLian;
            else if (tbox == tboxTrade) op = HotKeyHelper.HotOp.DinDang;
            else if (tbox == tboxHeDui) op = HotKeyHelper.HotOp.HeDui;
            else if (tbox == tboxQinKong) op = HotKeyHelper.HotOp.QinKong;
            else if (tbox == tboxKnowledge) op = HotKeyHelper.HotOp.ZhiSi;
            else if (tbox == tboxMemo) op = HotKeyHelper.HotOp.Memo;
            else op = HotKeyHelper.HotOp.Unknown;


            return op;
        }


        /// <summary>
        /// 按键上升时触发
        /// </summary>
        /// <param name="a"></param>
        private void OperKeyUp(object a, KeyEventArgs b)
        {
            //上升按键是 F1-F12 键，则不处理
            if (b.Key >= Key.F1 && b.Key <= Key.F12)
                return;


            // F1 to F12 are skipped above because a lone function key is already a complete
            // combination.
            TextBox tbox = a as TextBox;

            //右键内容去除“Ctrl 按键”,以便前面的判断
            string boxText = tbox.Text.Replace("Ctrl 按键", "");

            //这些情况下就无需处理弹窗
            if (boxText == HotKeyHelper.ZERO_KEY ||
                (boxText.Contains("键") && !(boxText.EndsWith("键") && !boxText.EndsWith(KEY_SUFFIX))))
                return;


            // The return above fires when the box is empty-key text, or holds a description
            // containing 键 that does not end in 键 or ends in KEY_SUFFIX. For example, "Ctrl 按键"
            // becomes "" after the Replace, contains no 键, and so reaches this point and is
            // restored.
            HotKeyHelper.HotOp op = GetHotKeyOpType(a);

            //操作热键，如：插件、查爬、查联、定当等
            System.Windows.Forms.Keys keys;
            // Text left mid-combination is replaced by the saved key for this operation, or by the
            // empty-key text with a warning sound when none is saved.
            if (Params.HotKey.GetHotKey(op, out keys))
            {
                tbox.Text = HotKeyHelper.GetLastHotKeyDesc(keys);
                HotKeyTip.ClearTipForKeyConflictTip();
            }
            else
            {
                tbox.Text = HotKeyHelper.ZERO_KEY;
                SystemSounds.Exclamation.Play();
            }
        }
        #endregion


        /// <summary>
        /// 保存时触发
        /// </summary>
        /// <param name="seller"></param>
        public void Save(string seller)
        {

        }


        /// <summary>
        /// 保存设置
        /// </summary>
        private void Save(object tag)
        {
            // Only an HkTag carries the operation, clear flag and key needed by SaveHotKey; any
            // other Tag value is ignored.
            HkTag t = tag as HkTag;
            if (t != null)
            {
                Params.HotKey.SaveHotKey(t.Op, t.IsClear, t.Keys);
            }
        }


        /// <summary>
        /// 回到快捷键设定
        /// </summary>
        public void RestoreDefault()
        {
            //回默认值
            Params.HotKey.SaveHotKey(HotKeyHelper.HotOp.ChaDan, HotKeyHelper.CHA_DAN);
            // Seven operations are reset to HotKeyHelper's default constants. Memo is not among
            // them, so its stored key stays as it is.
            Params.HotKey.SaveHotKey(HotKeyHelper.HotOp.ChaJian, HotKeyHelper.CHA_JIAN);
            Params.HotKey.SaveHotKey(HotKeyHelper.HotOp.ChaLian, HotKeyHelper.CHA_LIAN);
            Params.HotKey.SaveHotKey(HotKeyHelper.HotOp.DinDang, HotKeyHelper.DING_DANG);
            Params.HotKey.SaveHotKey(HotKeyHelper.HotOp.HeDui, HotKeyHelper.HE_DUI);
            Params.HotKey.SaveHotKey(HotKeyHelper.HotOp.QinKong, HotKeyHelper.QIN_KONG);
            Params.HotKey.SaveHotKey(HotKeyHelper.HotOp.ZhiSi, HotKeyHelper.ZHI_SI);



            //初始化 UI
            InitUI(_seller);
        }


        /// <summary>
        /// 初始化 UI
        /// </summary>
        /// <param name="seller">员工ID</param>
        public void InitUI(string seller)
        {
            // The seller ID is kept so RestoreDefault can redraw the boxes without being given it
            // again.
            _seller = seller;
            HotKeyTip.DefTip();

            // Each box is filled from HotKeyHelper's description property for its operation;
            // tboxTrade maps to DinDang and tboxKnowledge to ZhiSi, matching GetHotKeyOpType.
            tboxChaDan.Text = HotKeyHelper.ChaDangHotKeyDesc;
            tboxMemo.Text = HotKeyHelper.MemoHotKeyDesc;
            tboxChajian.Text = HotKeyHelper.ChaJianHotKeyDesc;
            tboxChaLian.Text = HotKeyHelper.ChaLianHotKeyDesc;
            tboxTrade.Text = HotKeyHelper.DinDangHotKeyDesc;
            tboxHeDui.Text = HotKeyHelper.HeDuiHotKeyDesc;
            tboxQinKong.Text = HotKeyHelper.QinKongHotKeyDesc;
            tboxKnowledge.Text = HotKeyHelper.ZhiSiHotKeyDesc;
        }




        /// <summary>
        /// 父窗口点击导航时触发
        /// </summary>
        public void NavHelp()
        {
        }

        /// <summary>
        /// 获取对应的说明
        /// </summary>
        /// <returns></returns>
        public Help.HelpData GetHelpData()
        {
            return null;
        }




        #region - Focus -
        /// <summary>
        /// 文本框获得焦点
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private void TboxGetFocus(object a, RoutedEventArgs b)
        {
            // While a box has focus, the gray instructions replace any earlier error.
            HotKeyTip.FocusTip();
        }


        /// <summary>
        /// 文本框失去焦点
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private void TboxLostFocus(object a, RoutedEventArgs b)
        {
            // Leaving a box resets the tip to the default gray text, whatever message was showing.
            HotKeyTip.DefTip();
        }
        #endregion



        /// <summary>
        /// 用于保存快捷设置的标记类
        /// </summary>
        class HkTag
        {
            /// <summary>
            /// The operation this hot key belongs to, as worked out from the sending text box.
            /// </summary>
            public HotKeyHelper.HotOp Op;

            /// <summary>
            /// True when the entry means "no hot key", either because the user cleared it or
            /// because registration failed.
            /// </summary>
            public bool IsClear;

            /// <summary>
            /// The Windows Forms key value, with modifiers, that was registered. For a cleared
            /// entry it is only a filler value.
            /// </summary>
            public Keys Keys;


            public HkTag(HotKeyHelper.HotOp op, bool isClear, Keys keys)
            {

                Op = op;
                IsClear = isClear;
                Keys = keys;
            }
        }
    }
}
