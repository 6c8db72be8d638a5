/*
 * Exports a goods knowledge-base template for a shop. The user picks a save path, and a folder
 * named after it is created. Export loads an id-keyed dictionary of advanced goods info on a
 * background task, then passes a callback to BasicGoodsInfoManager.UseAllGoodsInfo. That callback
 * calls ExportInner, which writes one row per item under a header and uses findOuterID for each
 * row's outer id. startExport and endExport bracket the work.
 */
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.Common;
using ErenLib.Extensions;
using ErenLib.Misc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    class KnowledgeTemplateExporterV2
    {
        public static async void Export(string mainNick, Action startExport, Action endExport)
        {
            var fn = ErenLib.Wpf.Extensions.SaveFileDialogEx.GetSaveFilename(
                "请选择保存知识库模板的位置",
                "Excel知识库模板(*.xlsx)|*.xlsx",
                $"{mainNick}_{DateTime.Now.xToDateString()}淘宝店铺商品知识库模板.xlsx");
            // A cancelled dialog ends the export before any folder is created or startExport
            // fires.
            if (string.IsNullOrEmpty(fn)) return;
            ErenLib.Util.Assert(System.IO.Path.GetExtension(fn).ToLower() == ".xlsx");
            var dir = fn.Substring(0, fn.Length - 4);
            System.IO.Directory.CreateDirectory(dir);
            var picDir = dir + "\\插图";
            System.IO.Directory.CreateDirectory(picDir);

            startExport?.Invoke();
            // The output path moves into the new folder and keeps the chosen file name.
            fn = dir + "\\" + System.IO.Path.GetFileName(fn);
            // The lookup is awaited before the goods list is requested, so the callback can use
            // it.
            var outidCsv = await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                return AdvanceGoodsInfoDownloader.GetFromFile(mainNick);
            });

            void finallyExportInner(List<GoodsInfoBasic> giblist, bool isSucc)
            {
                // When the goods list could not be gathered, nothing is written and failure is
                // reported.
                if (!isSucc)
                {
                    endExport?.Invoke();
                    MsgBox.ShowTip("导出知识库失败");
                    return;
                }
                try
                {
                    ExportInner(fn, mainNick, giblist, outidCsv);
                }
                catch (Exception ex)
                {
                    // The success tip is skipped here, but the finally block still calls
                    // endExport.
                    MsgBox.Info(ex.Message);
                    return;
                }
                finally
                {
                    endExport?.Invoke();
                }
                MsgBox.ShowTip("导出知识库成功");
            }

            BasicGoodsInfoManager.UseAllGoodsInfo(mainNick, finallyExportInner, false);
        }

        private static void ExportInner(string fn, string mainNick, List<GoodsInfoBasic> giblist, Dictionary<long, GoodsInfoAdvance> advDict)
        {
            var table = KnowledgeExporterV2.getGoodsInfoHeader(mainNick);

            // Each row holds NumIid, the outer id, the title and four empty cells.
            foreach (var info in giblist.xSafeForEach())
            {
                var line = new List<string>();
                line.Add(info.NumIid.ToString());
                line.Add(findOuterID(info, advDict));
                line.Add(info.Title);
                line.Add("");
                line.Add("");
                line.Add("");
                line.Add("");
                table.Add(line);
            }

            CsvFileHelper.WriteCsvFile(table, fn);
        }

        /// <summary>
        /// Uses the item's own OuterId unless it is empty. Otherwise it uses getTaobaoCode from
        /// advDict's entry for the same NumIid, or "" if there is no entry.
        /// </summary>
        private static string findOuterID(GoodsInfoBasic info, Dictionary<long, GoodsInfoAdvance> advDict)
        {
            string ret = "";
            if (string.IsNullOrEmpty(info.OuterId))
            {
                if (advDict.ContainsKey(info.NumIid))
                {
                    
                    var assoInfo = advDict[info.NumIid];

                    ret = assoInfo.getTaobaoCode();
                }
            }
            else
            {
                ret = info.OuterId;
            }

            return ret;
        }
    }
}
