/*
 * A dialog for testing robot reply rules against a typed question. On each test, btnTest_Click
 * writes the previous own message and a goods key into ChatContext's static test fields, then
 * passes the question, the seller and the answer tree to TestItemCreator.TestAsync. The radio
 * buttons set _goodsKeyType, which picks the text box that GetGoodsKey reads and the TalkingGoods
 * argument that InitTestGoodsID fills. The edit hyperlink opens the rule editor for _hitRule when
 * it is set.
 */
using EaseTalk.Common;
using EaseTalk.Common.Windows;
using EaseTalk.Robot.Rule.Finder;
using EaseTalk.Robot.Rule.Testor;
using ErenLib.Wpf.Extensions;
using EaseTalkClientServerShare.Entity;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EaseTalk.Robot.Rule
{
    /// <summary>
    /// WndRuleTestor.xaml 的交互逻辑
    /// </summary>
    public partial class WndRuleTestor : EtWindow
    {
        TreeViewItem _rootTvi;
        RobotRuleEntity _specifiedRule;
        bool _isShowEditLink;
        RobotRuleEntity _hitRule;
        /// <summary>
        /// Starts as goods ID and changes only in radGoodsMatchType_Checked.
        /// </summary>
        RobotRuleEntity.ApplyToGoodsEnum _goodsKeyType = RobotRuleEntity.ApplyToGoodsEnum.GoodsID;

        public WndRuleTestor(RobotRuleEntity specifiedRule = null, bool showEditLink = true)
        {
            InitializeComponent();
            _specifiedRule = specifiedRule;
            _isShowEditLink =showEditLink;
            // With no rule given, the banner keeps its XAML visibility.
            if (specifiedRule != null)
            {
                tblkSpecifiedRule.Text = "特定关键词模版:" + specifiedRule.GetDisplayText();
                tblkSpecifiedRule.Visibility=Visibility.Visible;
            }

         // Root node of the answer tree, created once per window and passed on as part of
         // tvAnswer.
         _rootTvi=   tvAnswer.xAppend("回答", null);
        }

        public static void MyShowDialog(string seller, Window owner, RobotRuleEntity specifiedRule = null, bool showEditLink = true)
        {
            var dlg = new WndRuleTestor(specifiedRule, showEditLink);
            dlg.ShowDialogFor(seller, owner, null, false);
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabled so tests cannot overlap; only the callback given to TestAsync turns it
                // back on.
                btnTest.IsEnabled = false;

                //前置设置：聊天上文、商品
                InitChatContext();

                //开始测试
                string q = tboxQuestion.Text.Trim();
                TestItemCreator.TestAsync(q, Seller, tvAnswer, this, true, ()=> { btnTest.IsEnabled = true; });
            }
            catch (System.Exception ex)
            {
                MsgBox.ShowError(ex.Message, null, null);
            }
        }

        private void ShowTip(string log)
        {
            tblkTip.Text = log;
            tblkTip.Visibility=Visibility.Visible;
        }
        private void HideTip()
        {
            tblkTip.Visibility=Visibility.Collapsed;
        }
        private void InitChatContext()
        {
            InitChatRecordSelf();
            InitTestGoodsID();
        }

        private void InitTestGoodsID()
        {
            //取值
            string goodsKey = GetGoodsKey();
            // Clearing it keeps goods from an earlier test from carrying into this one.
            if (string.IsNullOrEmpty(goodsKey))
            {
                ChatContext.TestTalkingGoods=null;
                return;
            }

            //区分goods id还是类目
            var goodsId = _goodsKeyType == RobotRuleEntity.ApplyToGoodsEnum.GoodsID ? goodsKey : null;
            var goodsCatalogeNames = _goodsKeyType == RobotRuleEntity.ApplyToGoodsEnum.GoodsCatalog ? goodsKey : null;
            var goodsKeyWords = _goodsKeyType == RobotRuleEntity.ApplyToGoodsEnum.GoodsKeyWords ? goodsKey : null;
            var tg = new TalkingGoods(goodsId, new List<string> { goodsCatalogeNames }, goodsKeyWords, DateTime.Now);
            ChatContext.TestTalkingGoods = tg;
        }

        /// <summary>
        /// Returns the trimmed text of the box for the current type. Any other enum value gives
        /// null, which InitTestGoodsID treats as no goods.
        /// </summary>
        private string GetGoodsKey()
        {
            switch (_goodsKeyType)
            {
                case RobotRuleEntity.ApplyToGoodsEnum.GoodsID:
                    return tboxGoodsId.Text.Trim();
                case RobotRuleEntity.ApplyToGoodsEnum.GoodsCatalog:
                    return tboxGoodsCatalog.Text.Trim();
                case RobotRuleEntity.ApplyToGoodsEnum.GoodsKeyWords:
                    return tboxGoodsKey.Text.Trim();
                default:
                    return null;

            }
        }

        /// <summary>
        /// Blank or whitespace-only text stores null rather than an empty string.
        /// </summary>
        private void InitChatRecordSelf()
        {
            var r = tboxPreAnswer.Text.Trim();
            if (!string.IsNullOrEmpty(r))
            {
                ChatContext.TestChatRecordSelf=r;
            }
            else
            {
                ChatContext.TestChatRecordSelf=null;
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless a hit rule is recorded. The editor's callback is empty.
            if(_hitRule != null)
            WndRuleEditor.Edit(_hitRule, Seller, _hitRule.DbAccount, this,x=>{ });
        }

        private void radGoodsMatchType_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores Checked events raised while the window is still loading, such as a radio
            // button checked in XAML.
            if (!IsLoaded) return;
            var radBtn=sender as RadioButton;
            if (radBtn == radGoodsCatalog)
            {
                tboxGoodsCatalog.Visibility=Visibility.Visible;
                tboxGoodsId.Visibility=Visibility.Collapsed;
                tboxGoodsKey.Visibility=Visibility.Collapsed;
                _goodsKeyType=RobotRuleEntity.ApplyToGoodsEnum.GoodsCatalog;
            }
            else if (radBtn == radGoodsKey)
            {
                tboxGoodsCatalog.Visibility=Visibility.Collapsed;
                tboxGoodsId.Visibility=Visibility.Collapsed;
                tboxGoodsKey.Visibility=Visibility.Visible;
                _goodsKeyType=RobotRuleEntity.ApplyToGoodsEnum.GoodsKeyWords;
            }
            else if (radBtn == radGoodsId)
            {
                tboxGoodsCatalog.Visibility=Visibility.Collapsed;
                tboxGoodsId.Visibility=Visibility.Visible;
                tboxGoodsKey.Visibility=Visibility.Collapsed;
                _goodsKeyType=RobotRuleEntity.ApplyToGoodsEnum.GoodsID;
            }
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // The window's name is the help topic key.
            EaseTalk.Help.HelpManager.ShowHelp(new string[] { "WndRuleTestor" });
        }
    }
}
