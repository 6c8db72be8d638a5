/*
 * Hosts a history chat record viewer with analysis, query (look) and import/export tabs, each
 * driven by its own helper object that the constructor creates with a reference back to this
 * window. Nearly every event handler only forwards its arguments to the matching helper, so the
 * tab logic lives in those helpers. The query tab runs its first search automatically, and once
 * only, when it loads while selected. Closing the record importer dialog re-runs a search.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using ErenLib.Wpf;
using ErenLib.Wpf.Extensions;
using ErenLib;
using System.Collections.Generic;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using Newtonsoft.Json;
using System.Data.OleDb;
using System.Data.SqlClient;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Common.Windows;
using EaseTalk.HistoryChatRecord.HistoryRecordViewer;

namespace EaseTalk.HistoryChatRecord
{
    /// <summary>
    /// WndHistoryRecordViewer.xaml 的交互逻辑
    /// </summary>
    public partial class WndHistoryRecordViewer : EtWindow
    {
        AnalysisTabHelper _analysisTabHelper;
        LookTabHelper _lookTabHelper;
        ImportTabHelper _importTabHelper;
        /// <summary>
        /// Set on the first automatic query search so later Loaded events for the look tab do not
        /// repeat it.
        /// </summary>
        bool _hadInitRecordViewer = false;

        public WndHistoryRecordViewer()
        {
            InitializeComponent();
            // Helpers are built only after InitializeComponent, because they take this window and
            // its named controls.
            this._analysisTabHelper = new AnalysisTabHelper(this);
            this._lookTabHelper = new LookTabHelper(this);
            this._importTabHelper = new ImportTabHelper(this);
        }

        void EtWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region 分析对话记录
        //重置分析条件
        void AnalysisReset_Click(object sender, RoutedEventArgs e)
        {
            _analysisTabHelper.InitAction();
        }

        void AnalysisKeyType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null-conditional call skips selection changes raised while the XAML is still
            // loading, since the helper is not yet assigned then.
            _analysisTabHelper?.HistoryRecordAnalysis_sellEdit_TextChanged(sender, e);
        }

        void AnalysisSearch_Click(object sender, RoutedEventArgs e)
        {
            _analysisTabHelper.Button_Search_Click(sender, e);
        }

        void AnalysisSearchMenuItem1_Click(object sender, RoutedEventArgs e)
        {
            _analysisTabHelper.button_addRule_Click(sender, e);
        }

        void AnalysisSearchMenuItem2_Click(object sender, RoutedEventArgs e)
        {
            _analysisTabHelper.button_addRuleByLR_Click(sender, e);
        }
        #endregion

        #region　查询对话记录
        /// <summary>
        /// Opens the viewer modally for the given nick; any exception is logged with a category and
        /// source instead of being rethrown.
        /// </summary>
        public static void Test(string nick)
        {
            string sNick = AccountHelper.ToAccountIDFormat(nick);
            try
            {
                WndHistoryRecordViewer w = new WndHistoryRecordViewer();
                w.ShowDialogEx(null, nick, false);
            }
            catch (Exception ex) { Log.Exception(ex, "咨询内容", "WndHistoryRecordViewer"); }
        }

        //重置查询条件
        void LookReset_Click(object sender, RoutedEventArgs e)
        {
            _lookTabHelper.InitAction();
        }
        //查询按钮执行操作
        void LookSearch_Click(object sender, RoutedEventArgs e)
        {
            _lookTabHelper.Look_Click(sender, e);

        }

        #endregion

        #region 导出到 普通
        // 导出到高级部分
        void ExportAdvanced_Click(object sender, RoutedEventArgs e)
        {
            _importTabHelper.ExportAdvanced_Click(sender, e);
        }

        void Export_Click(object sender, RoutedEventArgs e)
        {
            _importTabHelper.Export_Click(sender, e);
        }
        #endregion


        /// <summary>
        /// Public entry point that lets other code push a list of sentence contexts into the look
        /// tab.
        /// </summary>
        public void ImportHistoryContexts(List<HistorySentenceContext> list)
        {
            _lookTabHelper.SetLook(list);
        }


        void ImportChatData_Click(object sender, RoutedEventArgs e)
        {
            _importTabHelper.btnImportChatData_Click(sender, e);
        }

        void ImportHelp_Click(object sender, RoutedEventArgs e)
        {
            _importTabHelper.button2_Click(sender, e);
        }

        void OpenChatRecordImporter_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the importer closes, so the search clicked next sees
            // whatever was imported.
            new WndChatRecordImporter { Owner = this }.ShowDialog();
            btnSearch.xPerformClick();
        }

        void TabLook_Loaded(object sender, RoutedEventArgs e)
        {
            // Both conditions are needed: Loaded can fire again when the tab is re-shown, and only
            // a selected tab should trigger the search.
            if (this.tabiLook.IsSelected && !_hadInitRecordViewer)
            {
                _hadInitRecordViewer = true;
                this.lbtnSearch.xPerformClick();
            }
        }

        void Help_Click(object sender, RoutedEventArgs e)
        {
            // Opens help on the topic key for this viewer.
            EaseTalk.Help.HelpManager.OpenHelp("HistoryRecordViewer");
        }

    }


}
