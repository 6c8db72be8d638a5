/*
 * Drives the import tab of the history record viewer, which loads chat record files into
 * ChatRecordManager and writes stored dialogs back out as text. The import button lets the user
 * pick several .txt or .xml files. It parses each file and imports its dialogs, reports per-file
 * and total counts, and finally clicks the analysis search button so the other tab shows the new
 * data. The export buttons read dialogs from ChatRecordManager, optionally filtered by the look
 * tab's seller and guest, and pass them to the file writer.
 */
using ErenLib;
using ErenLib.Wpf.Extensions;
using EaseTalk.Common;
using EaseTalk.HistoryChatRecord.FileParser;
using EaseTalkClientServerShare.Entity;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace EaseTalk.HistoryChatRecord.HistoryRecordViewer
{
    internal class ImportTabHelper : TabHelper
    {
        public ImportTabHelper(WndHistoryRecordViewer wnd) : base(wnd) { }

        public void button2_Click(object sender, RoutedEventArgs e)
        {
            MsgBox.genView("操作方法：\n选择线上导出的聊天记录。或者选择微信聊天记录的txt文件", null, null);
        }

        #region 文件导入聊天记录

        public void btnImportChatData_Click(object sender, RoutedEventArgs e)
        {
            _wnd.bar.Value = _wnd.bar.Minimum;
            var fns = GetFileNames();
            // Cancelling the file dialog returns here with the progress bar already reset to its
            // minimum.
            if (fns == null || fns.Length == 0) return;
            int n = 0;
            int nRemove = 0;
            // The bar is indeterminate while files are processed, because the total work is
            // unknown in advance.
            _wnd.bar.IsIndeterminate = true;
            foreach (var fn in fns)
            {
                int nRemove2;
                int n3 = ImportFileData(fn, out nRemove2);
                var result = string.Format("导入文件：{0}\n导入{1}条有效数据。", Path.GetFileName(fn), n3);
                // The 2000 KB limit is only written into the message; the removal count comes from
                // ImportDialogs.
                if (nRemove2 > 0) result += string.Format("由于体积超过{0}KB被删除的文件{1}条。", 2000, nRemove2);
                result += string.Format("\n共有{0}条问答数据", ChatRecordManager.QACount);
                // Each per-file message replaces the previous one in the same text block, and the
                // summary after the loop replaces the last of them.
                SetResultText(result);
                n += n3;
                nRemove += nRemove2;
            }
            _wnd.bar.IsIndeterminate = false;
            _wnd.bar.Value = _wnd.bar.Maximum;
            var result2 = string.Format("导入文件{0}个。导入{1}条有效数据。", fns.Length, n);
            if (nRemove > 0) result2 += string.Format("由于体积超过{0}KB被删除的文件{1}个。", 2000, nRemove);
            result2 += string.Format("\n共有{0}条问答数据", ChatRecordManager.QACount);
            SetResultText(result2);
            // Clicking the search button re-runs the analysis search over the newly imported data.
            _wnd.btnSearch.xPerformClick();
        }

        private void SetResultText(string msg)
        {
            _wnd.itblkResult.Text = msg;
        }

        /// <summary>
        /// 从指定文件读取聊天记录，并导入数据库
        /// </summary>
        /// <param name="fn"></param>
        private Int32 ImportFileData(String fn, out int removeCount)
        {
            // Set before the try so that a file that fails to parse reports 0 imported and 0
            // removed, and the loop in the caller continues with the next file.
            removeCount = 0;
            int cnt = 0;
            try
            {
                var dialogs = HistoryChatRecordFileParser.Parse(fn);
                cnt = ChatRecordManager.ImportDialogs(dialogs, out removeCount);
            }
            catch (System.Exception ex)
            {
                // Any parse or import failure is logged with a hint about a language or format
                // mismatch; it is not rethrown.
                Log.Exception(ex, "读取微信聊天记录文本文件失败。可能当前界面与微信聊天记录文本语言不一致，或者文件格式错误。");
            }
            return cnt;
        }

        /// <summary>
        /// Returns every file picked, or null when the dialog is cancelled or closed.
        /// </summary>
        private string[] GetFileNames()
        {
            var ofd = new Microsoft.Win32.OpenFileDialog() {
                Multiselect = true,
                Title = "选择aa__***到***.xml文件",
                Filter = "*.txt;*.xml|*.txt;*.xml",
                CheckFileExists = true,
            };
            var result = ofd.ShowDialog();
            if (result == true) {
                return ofd.FileNames;
            }
            return null;
        }
        #endregion

        #region 导出聊天记录

        /// <summary>
        /// Writes every stored dialog, as questions and answers, to a text file and opens it.
        /// </summary>
        public void Export_Click(object sender, RoutedEventArgs e)
        {
            // Passing null for both seller and guest asks for the dialogs without filtering.
            HistoryChatRecordFileParser.TestWriteFile(ChatRecordManager.GetDialogs(null, null));
        }

        /// <summary>
        /// Writes the dialogs of the customer and seller chosen on the look tab to a text file and
        /// opens it.
        /// </summary>
        public void ExportAdvanced_Click(object sender, RoutedEventArgs e)
        {
            string seller = _wnd.lcomboSellers.Text.Trim();
            // The "all" entry maps to null so that every seller is included.
            if (seller == StrAll) seller = null;
            var dialogs = ChatRecordManager.GetDialogs(seller, _wnd.ltboxGuest.Text.Trim());
            // Null entries are removed from the list before it is written.
            HistoryChatRecordFileParser.TestWriteFile(dialogs.FindAll(d => d != null));
        }
        #endregion

        /// <summary>
        /// This tab has no controls to reset.
        /// </summary>
        public override void InitAction() { }
    }
}
