/*
 * Exports the goods knowledge stored for mainNick to a CSV file plus an image folder. The public
 * entry points pick a target path, rebuild a folder named after the CSV and then hand off to
 * ExportInner. ExportInner starts from the three leading rows of BuildAllGoodsInfoList and appends
 * one row per stored knowledge entry and one per weight entry. It also copies each referenced
 * image into the folder, then writes everything with a single CSV call. Export runs that work on a
 * background task between the caller's start and end callbacks, while ExportToDesktop runs it
 * inline without asking for a path.
 */
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using ErenLib.Wpf;
using ErenLib.Wpf.Extensions;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Common;
using EaseTalkClientServerShare;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    /// <summary>
    /// 导出知识库内容到Excel
    /// </summary>
    /// <remarks>
    /// 只许在知识库界面调用，这个类不维护数据状态，而是从数据库读取
    /// </remarks>
    class KnowledgeExporter
    {
        /// <summary>
        /// 导出列头 CSV形式 不止完全对应 KnowledgeItem 因为还有 重量导出内容
        /// </summary>
        public const string FieldNameCsv = "宝贝id,宝贝名字(可留空),知识标题,知识内容,知识图片文件名,程序数据(手工输入时留空)";

        /// <summary>
        /// Second row of every export: the three leading rows are the version, this notice and the
        /// column header.
        /// </summary>
        public const string AlertNotice = "最初3行的内容请勿改动！！！";
        /// <summary>
        /// 重量知识中的知识标题固定为这个
        /// </summary>
        public const string WeightTitle = "重量千克";
        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="startExport">允许 UI导出 按钮不响应，显示等待效果</param>
        public async static void Export(string mainNick, Action startExport, Action endExport)
        {
            var fn = SaveFileDialogEx.GetSaveFilename("路径", "impexpK.csv", string.Format("{0}_知识导出 {1} {2}", Constants.AppName, DateTime.Now.xToDateString(), mainNick));
            // An empty name ends the export before any folder is created or deleted.
            if (string.IsNullOrEmpty(fn))
                return;
            // The Substring below strips exactly four characters, so the extension must be .csv,
            // compared case-insensitively.
            Util.Assert(Path.GetExtension(fn).ToLower() == ".csv", "", "impexpK.csv", "扩展名必须是csv", 29);

            //删除，建立图片目录
            var dirBase = fn.Substring(0, fn.Length - ".csv".Length);
            // An earlier export folder with the same name (its CSV is inside) is deleted, images
            // included, before it is created again; any other folder of that name is kept.
            if (File.Exists(dirBase + "/" + Path.GetFileName(fn)))
                DirectoryEx.DeleteC(dirBase, wait:true);
            // Example: choosing D:/a/x.csv gives folder D:/a/x, with the CSV written to
            // D:/a/x/x.csv and the images in D:/a/x/ plus ImgBaseSubDir.
            Directory.CreateDirectory(dirBase);
            var imgDir = dirBase + "/" + EaseTalk.AssistWindow.Service.AssistBase.ImgBaseSubDir;
            Directory.CreateDirectory(imgDir);
   
            // startExport runs on the calling thread before the task starts, and endExport in the
            // finally block runs whether ExportInner succeeds or throws.
            if (startExport != null)
                startExport();
            fn = dirBase + "/" + Path.GetFileName(fn);
            int cnt;
            try
            {
                // LongRunning requests a dedicated thread for the database reads and file copies,
                // which keeps them off the caller's thread.
                cnt = await Task.Factory.StartNew(() =>
                {
                    return ExportInner(fn, mainNick, imgDir);
                }, TaskCreationOptions.LongRunning);
            }
            catch (Exception ex)
            {
                // A failure shows only the exception message and skips the count dialog, and
                // nothing removes the partly written folder.
                MsgBox.Info(ex.Message);
                return;
            }
            finally
            {
                if (endExport != null) 
                    endExport();
            }

            MsgBox.Info(string.Format("导出知识{0}条", cnt));
        }

        /// <summary>
        /// 直接导出到桌面，不询问路径
        /// </summary>
        public static void ExportToDesktop(string mainNick)
        {
            var fn = string.Format("{0}/知识导出 {1} {2}.csv", PathEx.DeskTopPath, DateTime.Now.xToDateString(), mainNick);

            //删除，建立图片目录
            var dirBase = fn.Substring(0, fn.Length - ".csv".Length);
            // Unlike Export, the folder is deleted without first checking for a CSV inside it, so
            // an earlier folder of the same name is always replaced.
            DirectoryEx.DeleteC(dirBase, wait:true);
            Directory.CreateDirectory(dirBase);
            var imgDir = dirBase + "/" + EaseTalk.AssistWindow.Service.AssistBase.ImgBaseSubDir;
            Directory.CreateDirectory(imgDir);

            fn = dirBase + "/" + Path.GetFileName(fn);
            // Runs on the calling thread, ignores the returned count, and lets exceptions reach
            // the caller.
            ExportInner(fn, mainNick, imgDir);
        }

        /// <summary>
        /// 构建全部信息列表
        /// </summary>
        /// <returns></returns>
        public static List<List<string>> BuildAllGoodsInfoList(string mainNick)
        {
            var li = new List<List<string>>();
            // Row 1 holds the installed version, row 2 the notice and row 3 the column names split
            // from FieldNameCsv, and ExportInner appends the data rows after them.
            li.Add(new List<string>() { ShareUtil.ConvertVersionToString(Version.InstalledVersionManager.CurrentVersion) });

            li.Add(new List<string>() { AlertNotice });

            var header = FieldNameCsv.Split(',');
            li.Add(new List<string>(header));

            return li;
        }

        /// <summary>
        /// 实际执行导出的函数
        /// </summary>
        /// <remarks>
        /// 因为这个函数使用到了UI线程的数据，所以要在非UI线程执行
        /// </remarks>
        static int ExportInner(string fn, string mainNick, string imgDir)
        {
            EaseTalk.Common.Db.DbSyner.VerifyIsOkAssertWhenNot(false);
            var li = BuildAllGoodsInfoList(mainNick);

            //类型知识 可识别知识 不可识别知识
            var items = DbHelper.Load<GoodsKnowledgeEntity>(mainNick)?.OrderByDescending(x => x.NumIid);
            // cnt rises only inside the callbacks, so it counts rows whose goods lookup invoked
            // the callback, while li.Add runs for every entry.
            int cnt = 0;
            foreach(var k in items.xSafeForEach())
            {
                //导出数据行
                var tmplist = new List<string>();
                //从网络更新网络数据 保证完整
                EaseTalk.AssistWindow.Widget.Right.Goods.Data.BasicGoodsInfoManager.UseGoodsInfoByNumiid(k.NumIid, mainNick, g => 
                {
                    // Six values in FieldNameCsv column order, with the goods name left null when
                    // no goods info is passed in.
                    tmplist.Add(k.NumIid.ToString());//宝贝id,         
                    tmplist.Add(g == null ? null : g.Title);//宝贝名字(可留空)
                    tmplist.Add(k.Title);//知识标题,
                    tmplist.Add(k.Content);//知识内容,
                    tmplist.Add(k.ImgFileName);//知识图片文件名,
                    tmplist.Add(k.EntityId);//程序数据(手工输入时留空)
                    cnt++;
                });
                li.Add(tmplist);

                // Only entries with an image name copy a file, into the imgDir created by the
                // caller.
                if (!string.IsNullOrEmpty(k.ImgFileName))
                {
                    GoodsKnowledgeImageHelper.CopyImageToDir(k.ImgFileName, imgDir);
                }
            }

            //重量 重量类型知识
            var ws = GoodsWeightManager.GetEntities(mainNick);
            foreach(var w in ws.xSafeForEach())
            {
                //导出数据行
                var tmplist = new List<string>();
                //从网络更新网络数据 保证完整
                EaseTalk.AssistWindow.Widget.Right.Goods.Data.BasicGoodsInfoManager.UseGoodsInfoByNumiid(w.NumIid, mainNick, g =>
                {
                    // Weight rows reuse the knowledge columns: WeightTitle as the title, the
                    // kilograms as the content, an empty image name, and the set time in the
                    // program-data column.
                    tmplist.Add(w.NumIid.ToString());//宝贝id,         
                    tmplist.Add(g == null ? null : g.Title);//宝贝名字(可留空)
                    tmplist.Add(WeightTitle);//知识标题,
                    tmplist.Add(w.ManualWeightKg.ToString());//知识内容,
                    tmplist.Add("");//知识图片文件名,
                    tmplist.Add(w.ManualWeightSetTime.ToString());//程序数据(手工输入时留空)
                    cnt++;
                });
                li.Add(tmplist);
            }

            //输出CSV文件
            CsvFileHelper.WriteCsvFile(li, fn, null);

            // The count covers both knowledge rows and weight rows.
            return cnt;
        }
    }
}
