/*
 * Drives the analysis tab of the history record viewer. InitAction resets the tab's filter
 * controls. A search click reads those controls into a KeySearchCondition and passes it with the
 * window to Searcher.Create. The two rule buttons open a rule selector, fill the search box and
 * key type from the chosen rule, then click the search button themselves. The watermark handler
 * keeps the search box hint in line with the selected key type.
 */
using System;
using ErenLib;
using ErenLib.Wpf.Extensions;
using EaseTalk.Common.Account;
using EaseTalk.Robot.Rule;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;

namespace EaseTalk.HistoryChatRecord.HistoryRecordViewer
{
    internal class AnalysisTabHelper : TabHelper
    {
        /// <summary>
        /// Not read by any member shown here.
        /// </summary>
        private List<HistorySentenceContext> _sentences;
        private Searcher _searchHelper;

        /// <summary>
        /// Set only for the duration of Button_Search_Click, so a click that arrives while that
        /// call is still running gets a beep and is ignored.
        /// </summary>
        private bool _isSearching;

        public AnalysisTabHelper(WndHistoryRecordViewer wnd) : base(wnd) => _isSearching = false;

        #region 初始化，清空状态

        public override void InitAction()
        {
            InitComboSeller(_wnd.acomboSellers);
            _wnd.atboxGuest.Text = "";
            // A start of 2000-01-01 and an end of now make the default range span all stored
            // records.
            _wnd.adateFrom.SelectedDate = new DateTime(2000, 1, 1);
            _wnd.adateTo.SelectedDate = DateTime.Now;
            _wnd.atboxSearch.Text = "";
            _wnd.acboxNotRepeat.IsChecked = false;
            _wnd.acboxOnlySearchQuestion.IsChecked = true;
            _wnd.atvAnalysis.Items.Clear();
            _wnd.acomboKeyType.SelectedIndex = 0;
            _wnd.acboxOnlySearchQuestion.IsChecked = true;
        }

        #endregion

        #region 聊天记录-搜索

        /// <summary>
        /// Turns the tab's controls into one KeySearchCondition; a null seller or date means that
        /// filter is not applied.
        /// </summary>
        private KeySearchCondition GeKeySearchCondition()
        {
            // 客户(普通文本/正则/通配符)
            string guest = _wnd.atboxGuest.Text.Trim();
            // 客服
            string org = _wnd.acomboSellers.Text.Trim();
            // The "全部" entry becomes null so that no seller filter is applied.
            if (org == "全部") org = null;
            // 时间开始
            DateTime? dtStart = _wnd.adateFrom.SelectedDate;
            // 时间结束
            DateTime? dtEnd = _wnd.adateTo.SelectedDate;
            // 搜索类型
            KeySearchTypeEnum searchType = KeySearchTypeEnum.Unknown;
            // The match is on the exact display text, so any combo item whose text differs from
            // these cases throws.
            switch (_wnd.acomboKeyType.Text)
            {
                case "关键词，无客服账号判断":
                    searchType = KeySearchTypeEnum.Keyword;
                    break;
                case "类似规则搜索(匹配全部客服账号)":
                    searchType = KeySearchTypeEnum.RuleAllAccount;
                    break;
                case "类似规则搜索(匹配当前客服账号)":
                    searchType = KeySearchTypeEnum.RulePubAccount;
                    break;
                case "类似规则搜索(匹配其他客服账号)":
                    searchType = KeySearchTypeEnum.RulePrvAccount;
                    break;
                case "按正则表达式搜索(匹配全部客服账号)":
                    searchType = KeySearchTypeEnum.PatternAllAccount;
                    break;
                case "按正则表达式搜索(匹配当前客服账号)":
                    searchType = KeySearchTypeEnum.PatternPubAccount;
                    break;
                case "按正则表达式搜索(匹配其他客服账号)":
                    searchType = KeySearchTypeEnum.PatternPrvAccount;
                    break;
                default:
                    throw new Exception("不存在的搜索类型");
            }
            string keyWord = _wnd.atboxSearch.Text.Trim();
            // An empty search box always falls back to a plain keyword search, whatever key type
            // is selected.
            if (keyWord == "") searchType = KeySearchTypeEnum.Keyword;
            // 仅仅搜索问题
            bool onlyQuestion = _wnd.acboxOnlySearchQuestion.IsChecked == true;
            // 自动去掉重复的问题
            bool notRepeat = _wnd.acboxNotRepeat.IsChecked == true;

            return new KeySearchCondition(
                guest,
                org,
                dtStart,
                dtEnd,
                onlyQuestion,
                notRepeat,
                keyWord,
                searchType,
                _wnd.Seller
                );

        }

        /// <summary>
        /// Runs on key type selection changes and ignores events raised before the window has
        /// loaded.
        /// </summary>
        public void HistoryRecordAnalysis_sellEdit_TextChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_wnd.IsLoaded) return;
            string text = "搜索包含该关键词的行";
            var kt = _wnd.acomboKeyType.xGetSelectedItemText();
            // The selected text is matched by prefix, so all three "类似规则" variants get the rule
            // hint and all three "按正则" variants get the pattern hint.
            if (kt.StartsWith("类似规则"))
            {
                text = "搜索与该规则类似的行";
            }
            else if (kt.StartsWith("按正则"))
            {
                text = "搜索与该正则表达式匹配的行";
            }
            _wnd.atboxSearch.Watermark = text;
        }

        public void Button_Search_Click(object sender, RoutedEventArgs e)
        {
            if (_isSearching) { ErenLib.Util.Beep(); return; }
            _isSearching = true;
            _wnd.atvAnalysis.Items.Clear();
            _wnd.lblStatus.Content = "";
            // Each new search clears the previous tree items and status text before the condition
            // is built.
            KeySearchCondition kw = GeKeySearchCondition();
            try
            {
                _searchHelper = Searcher.Create(kw, _wnd);
            }
            catch (Exception ex)
            {
                // A failure inside Searcher.Create is logged and not shown to the user.
                Log.Exception(ex);
            }
            _isSearching = false;
        }

        public void button_addRule_Click(object sender, RoutedEventArgs e)
        {
            // The callback receives the chosen rule's left side; an empty value leaves the tab
            // unchanged.
            WndRuleSelector.ShowDialog(_wnd.Seller, _wnd, (ruleLeft) =>
            {
                if (!string.IsNullOrEmpty(ruleLeft))
                {
                    var ent = RobotRuleEntityEx.GetRule(ruleLeft);
                    _wnd.atboxSearch.Text = ent.GetRuleCatalogPath();
                    // IsPub on the rule's database account picks index 2 or 3, then the search
                    // runs at once.
                    _wnd.acomboKeyType.SelectedIndex = AccountHelper.IsPub(ent.DbAccount, _wnd.Seller) ? 2 : 3;
                    _wnd.btnSearch.xPerformClick();
                }
            });
        }

        public void button_addRuleByLR_Click(object sender, RoutedEventArgs e)
        {
            WndRuleSelector.ShowDialogWithDbAccount(_wnd.Seller, _wnd, (left, right) =>
            {
                if (!string.IsNullOrEmpty(right))
                {
                    _wnd.atboxSearch.Text = right;
                    // Here the dialog supplies the account and rule text directly; IsPub selects
                    // index 5 or 6 before the search is triggered.
                    _wnd.acomboKeyType.SelectedIndex = AccountHelper.IsPub(left, _wnd.Seller) ? 5 : 6;
                    _wnd.btnSearch.xPerformClick();
                }
            });
        }

        #endregion
    }
}
