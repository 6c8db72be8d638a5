/*
 * Lets the user pick one or more chat record files, parses each into dialogs, imports them through
 * ChatRecordManager and shows per-file and total counts in the status text. A file that fails is
 * logged and counted as zero, and the loop goes on to the next file. Records are saved in the
 * background after each import and saved again when the window closes.
 */
using EaseTalk.HistoryChatRecord;
using EaseTalk.HistoryChatRecord.FileParser;
using EaseTalk.Common.Windows;
using ErenLib;
using ErenLib.Extensions;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.ComponentModel;

namespace EaseTalk.HistoryChatRecord
{
    /// <summary>
    /// WndChatRecordImporter.xaml 的交互逻辑
    /// </summary>
    public partial class WndChatRecordImporter : EtWindow
    {
        public WndChatRecordImporter()
        {
            InitializeComponent();
        }

        public static void Test()
        {
            var wnd = new WndChatRecordImporter();
            wnd.ShowDialog();
        }

        private void Button_ImportSelect_Click(object sender, RoutedEventArgs e)
        {
            var fns = SelectFile();
            // A cancelled dialog returns null, so nothing is imported or saved.
            if (fns == null || fns.Length == 0) return;
            int totalCount = 0;
            // The bar spins while the files import and is then filled to its maximum, since
            // progress is not tracked per file.
            bar.IsIndeterminate = true;
            foreach (var fn in fns)
            {
                SetResultText("正在导入：");
                int count = ImportFileData(fn);
                var msg = string.Format("『{0}』：{1}条数据られた", System.IO.Path.GetFileName(fn), count);
                SetResultText(msg);
                totalCount += count;
            }
            bar.IsIndeterminate = false;
            bar.Value = bar.Maximum;
            var msg2 = string.Format("{0}個のファイルから合計{1}条数据れた", fns.Length, totalCount);
            SetResultText(msg2);
            // Saving runs off the UI thread so the window stays responsive; Window_Closing saves
            // again on the UI thread.
            TaskEx.Run(() => { ChatRecordManager.Save(); });
        }
        /// <summary>
        /// 设置状态消息
        /// </summary>
        /// <param name="msg"></param>
        private void SetResultText(string msg)
        {
            tblkResult.Text = msg;
        }
        /// <summary>
        /// 导入文件数据
        /// </summary>
        /// <param name="fn"></param>
        /// <returns>导入数量</returns>
        private int ImportFileData(string fn)
        {
            int count = 0;
            try
            {
                List<Dialog> dialogs = HistoryChatRecordFileParser.Parse(fn);
                // The second output of ImportDialogs is discarded; only the returned count is
                // reported.
                count = ChatRecordManager.ImportDialogs(dialogs, out int _);
            }
            catch (Exception ex)
            {
                // Any parse or import exception ends this file's import, and count stays zero
                // because the assignment never completed.
                Log.Exception(ex, "读取文件错误", "从文件解析会话聊天记录时发生错误，导入终止", 83);
            }
            return count;
        }
        /// <summary>
        /// 选择文件
        /// </summary>
        /// <returns>文件路径</returns>
        private string[] SelectFile()
        {
            // Multiselect allows several files to be imported in one click, and CheckFileExists
            // rejects typed names of files that do not exist.
            var ofd = new OpenFileDialog() { Multiselect=true, Title = "请选择聊天记录文件", Filter = "自定义格式文本文件|*.txt|EaseTalk会话模板文件|*.ets", CheckFileExists = true };
            if (ofd.ShowDialog() == true)
            {
                return ofd.FileNames;
            }
            else return null;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Help_Click(object sender, RoutedEventArgs e)
        {
            OpenHelp("https://www.vendor-site.example/help/question/?cat=easetalk-software#ez-installation", null);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ChatRecordManager.Save();
        }
    }
}
