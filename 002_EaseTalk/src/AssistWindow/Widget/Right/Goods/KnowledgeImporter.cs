/*
 * Reads a CSV file of goods knowledge that the user picks and writes its rows into one shop's
 * knowledge and goods-weight data. GetFileType inspects the file's first cells to choose between
 * three importers. Import runs the chosen importer on a long-running task with DbSyner switched
 * off. Each importer returns an ImportResult through a callback, and that callback switches
 * syncing back on and shows a summary. Every importer turns each row into a small record and
 * checks it, then creates, updates or skips knowledge, sets weights, and writes rejected rows to
 * an error CSV next to the source file, each with a reason in front. Most entities go into a
 * shared modifiedList, which is saved in one DbHelper.UpdateEntities call after the row loop.
 */
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using Misc = ErenLib.Misc;
using ErenLib.Wpf.Extensions;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.Common;
using EaseTalk.Common.Db;
using EaseTalkClientServerShare.Entity;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    /// <summary>
    /// Static entry point. The nested importer classes each handle one file layout, and they share
    /// ImportResult, WriteCsvFile and ReportImportError from here.
    /// </summary>
    class KnowledgeImporter
    {
        /// <summary>
        /// Notice text for the Zskf template. It says the goods name is the item title shown on the
        /// web page, and that the first two template rows must not be changed or the import fails.
        /// </summary>
        public const string NoticeZskf = "说明：1.“宝贝名字”即网页中显示的该宝贝的标题\r\n\r\n2.【不要改动】前面两行（模板）的字，否则将无法导入！！！";
        /// <summary>
        /// Comma-separated column names of the Zskf template: goods name, knowledge title and
        /// knowledge content. They feed OneZskfKnowledge's GoodsTitle, Title and Content.
        /// </summary>
        public const string HeaderZskf = "宝贝名字,知识标题,知识内容";

        /// <summary>
        /// Layout detected by GetFileType. Unknown makes ImportInner return an error result without
        /// touching the database.
        /// </summary>
        private enum FileTypeEnum
        {
            Unknown,
            Zskf,
            EaseTalk,
            EaseTalkV2,
        }

        /// <summary>
        /// Outcome handed to the Import callback. Each importer fills it differently: ExistCount is
        /// set only by the V2 same-shop path, and TotalRowCount only by the two V2 paths, as the
        /// number of rows after the three header rows.
        /// </summary>
        public class ImportResult
        {
            public int TotalRowCount;
            public int ImportCount;
            public int FailCount;
            public int ExistCount;
            public string ErrDesc;
            public string ErrFileName;

            /// <summary>
            /// True when ErrDesc is null or empty. A whole-file failure sets ErrDesc, while a
            /// failed row only shows up in FailCount.
            /// </summary>
            public bool IsOk
            {
                get
                {
                    return string.IsNullOrEmpty(ErrDesc);
                }
            }
        }

        /// <summary>
        /// Asks for a file and, if one was chosen, runs the import in the background. startImport
        /// runs on the calling thread before the task starts. endImport is dispatched through
        /// DispatcherEx.xInvoke after the result has been handled.
        /// </summary>
        public static void Import(string mainNick, Action startImport, Action endImport)
        {
            string fn = ErenLib.Wpf.Extensions.OpenFileDialogEx.GetOpenFileName(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(468372), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(466748), null);
            // With no file name nothing runs, and neither startImport nor endImport is called.
            if (fn != null)
            {
                startImport?.Invoke();
                // LongRunning hints the scheduler to give the whole read-and-import pass a
                // dedicated thread.
                Task.Factory.StartNew(
                    () =>
                    {
                        try
                        {
                            // Syncing is switched off before any row is read and is switched back
                            // on only inside the result callback below, so every importer path
                            // must reach the callback for syncing to resume.
                            DbSyner.SetEnable(false);
                            ImportInner(fn, mainNick, (result) =>
                            {
                                try
                                {
                                    DbSyner.SetEnable(true);
                                    if (result.IsOk)
                                    {
                                        // PostOpEvent is raised only when at least one row was
                                        // imported, so an import that changed nothing does not
                                        // post it.
                                        if (result.ImportCount > 0) DbSyner.PostOpEvent();
                                        // The summary is formatted from ImportCount, ExistCount
                                        // and TotalRowCount, in that order. Failure details with
                                        // the error-file name are appended only when FailCount is
                                        // positive.
                                        string msg = string.Format(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(501134), result.ImportCount, result.ExistCount, result.TotalRowCount);
                                        if (result.FailCount > 0)
                                        {
                                            msg += string.Format(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(501226), result.FailCount, result.ErrFileName);
                                        }
                                        msg += vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(501288);
                                        MsgBox.Warning(msg, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(501392), null, null);
                                    }

                                    // endImport runs for both successful and error results. For an
                                    // error result no summary box is shown first.
                                    DispatcherEx.xInvoke(() =>
        {
            endImport?.Invoke();
        });
                                }
                                catch (Exception ex)
                                {
                                    // An exception while building or showing the summary lands
                                    // here. It is logged and shown, and endImport is not called in
                                    // that case.
                                    ErenLib.Log.Exception(ex, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(116708), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470622));
                                    MsgBox.Error(ex.Message);
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            // This handler only logs. Nothing is shown and no result callback runs
                            // from here.
                            ErenLib.Log.Exception(ex, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(116708), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470622));
                        }
                    }, TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>
        /// Writes the fail list as CSV and returns whether the write succeeded. On an exception it
        /// logs and asks the user, and on a yes answer it calls itself again with the same data, so
        /// each further yes retries once more. The returned value reflects a retry only if
        /// MsgBox.Ask runs its callback before returning.
        /// </summary>
        private static bool WriteCsvFile(List<List<string>> clist, string fn)
        {
            bool isok = false;
            try
            {
                CsvFileHelper.WriteCsvFile(clist, fn);
                isok = true;
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470594), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470622));
                string msg = string.Format(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470784));
                MsgBox.Ask(msg, (b) =>
                {
                    if (b)
                    {
                        isok = WriteCsvFile(clist, fn);
                    }
                });
            }
            return isok;
        }

        /// <summary>
        /// Reads the whole file into rows of cells, detects the layout and hands the rows to the
        /// matching importer. The error-file path passed on is a fixed file name in the same folder
        /// as the source CSV.
        /// </summary>
        private static void ImportInner(string fn, string mainNick, Action<ImportResult> callback)
        {
            try
            {
                List<List<string>> csvlist = CsvFileHelper.ReadCsvFile(fn);
                FileTypeEnum ft = GetFileType(csvlist);
                string errfn = Path.Combine(Path.GetDirectoryName(fn), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470840));
                switch (ft)
                {
                    case FileTypeEnum.EaseTalkV2:
                        // Image files are looked for in a fixed subfolder beside the CSV. When
                        // that folder does not exist, imgDir is passed on as null.
                        string imgDir = Path.Combine(Path.GetDirectoryName(fn), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(125796));
                        if (!Directory.Exists(imgDir)) imgDir = null;
                        EaseTalkImporterV2.ImportEaseTalkKnowledge(csvlist, mainNick, imgDir, errfn, callback);
                        break;
                    case FileTypeEnum.EaseTalk:
                        imgDir = Path.Combine(Path.GetDirectoryName(fn), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(125796));
                        if (!Directory.Exists(imgDir)) imgDir = null;
                        EaseTalkImporter.ImportEaseTalkKnowledge(csvlist, mainNick, imgDir, errfn, callback);
                        break;
                    case FileTypeEnum.Zskf:
                        ZskfImporter.ImportZskfKnowledge(csvlist, mainNick, errfn, callback);
                        break;
                    default:
                        // Unrecognised layout. The callback still runs, so Import switches syncing
                        // back on. ErrDesc is set, so no summary box is shown.
                        callback?.Invoke(new ImportResult() { ErrDesc = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470866) });
                        break;
                }
            }
            catch (Exception ex)
            {
                // Reading the file or dispatching failed. The error is logged and shown, then
                // handed to the callback so the caller can still finish.
                ErenLib.Log.Exception(ex, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470932), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470622));
                MsgBox.Error(ex.Message);
                callback?.Invoke(new ImportResult() { ErrDesc = ex.Message });
            }
        }

        /// <summary>
        /// Chooses the layout from fixed marker texts. Row 0's first cell separates the EaseTalk
        /// family from Zskf, and within the EaseTalk family a prefix on row 2's second cell marks
        /// V2. Any indexing or null error, such as an empty file or an EaseTalk file with fewer
        /// than three rows, is logged and yields Unknown.
        /// </summary>
        private static FileTypeEnum GetFileType(List<List<string>> csvlist)
        {
            FileTypeEnum ft = FileTypeEnum.Unknown;
            try
            {
                List<string> row0 = csvlist[0];
                if (row0[0] == vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(464704))
                {
                    List<string> row2 = csvlist[2];
                    if (row2[1].StartsWith(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470958)))
                    {
                        ft = FileTypeEnum.EaseTalkV2;
                    }
                    else
                    {
                        ft = FileTypeEnum.EaseTalk;
                    }
                }
                else if (row0[0] == vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470970))
                {
                    ft = FileTypeEnum.Zskf;
                }
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(471088), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470622));
            }
            return ft;
        }

        /// <summary>A failed V2 or older-format import: logged, shown, and handed on as a result with ErrDesc.</summary>
        private static ImportResult ReportImportError(Exception ex)
        {
            ErenLib.Log.Exception(ex, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500564), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470622));
            MsgBox.Error(ex.Message);
            return new ImportResult() { ErrDesc = ex.Message };
        }

        /// <summary>
        /// Imports the three-column template. Rows 0 and 1 are treated as template rows, and data
        /// starts at row 2.
        /// </summary>
        class ZskfImporter
        {
            /// <summary>
            /// Once the row-1 check passes, KnowledgeExporterV2.DeleteAllGoodsKnowledgeAndImages is
            /// called for the shop before any data row is read. The rows are then matched by goods
            /// title against the list that UseAllGoodsInfo hands to its callback.
            /// </summary>
            internal static void ImportZskfKnowledge(List<List<string>> csvlist, string mainNick, string errfn, Action<KnowledgeImporter.ImportResult> callback)
            {
                if (!IsZskfKnowledgeFileOk(csvlist))
                {
                    // A failed template check stops here with ErrDesc set, and the delete call
                    // above is not reached.
                    callback?.Invoke(new ImportResult() { ErrDesc = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500300) });
                }
                else
                {
                    KnowledgeExporterV2.DeleteAllGoodsKnowledgeAndImages(mainNick);
                    BasicGoodsInfoManager.UseAllGoodsInfo(mainNick, (gilist, b) =>
                    {
                        ImportResult result = ImportZskfKnowledgeInner(csvlist, mainNick, errfn, gilist);
                        callback?.Invoke(result);
                    }, false);
                }
            }

            /// <summary>
            /// Walks the rows from index 2 and counts the rows that created knowledge or set a
            /// weight. An exception in one row is logged and the loop moves on to the next row.
            /// </summary>
            private static ImportResult ImportZskfKnowledgeInner(List<List<string>> csvlist, string mainNick, string errfn, List<GoodsInfoBasic> gilist)
            {
                int count = 0;
                List<List<string>> failList = new List<List<string>>();
                List<EaseTalkEntityBase> modifiedList = new List<EaseTalkEntityBase>();
                for (int i = 2; i < csvlist.Count; i++)
                {
                    List<string> row = csvlist[i];
                    try
                    {
                        if (ImportOneZskfKnowledge(row, mainNick, failList, gilist, modifiedList))
                        {
                            count++;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErenLib.Log.Exception(ex, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500322), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470622));
                    }
                }

                // One batched save covers every entity queued by the rows; nothing is written per
                // row before this.
                DbHelper.UpdateEntities(modifiedList.ToArray());

                bool isok = false;
                if (failList.Count > 0)
                {
                    // Error-file header: a reason column followed by the three template columns.
                    // It matches the failed rows, which have their reason inserted at index 0.
                    List<string> header2 = new List<string>() { vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500374), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500386), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500398), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500410) };
                    failList.Insert(0, header2);
                    isok = WriteCsvFile(failList, errfn);
                }
                // ErrFileName is set only when the error file was written. With no failed rows
                // WriteCsvFile is never called and ErrFileName stays null.
                return new ImportResult() { ImportCount = count, FailCount = failList.Count, ErrFileName = isok ? errfn : null };

            }

            /// <summary>
            /// Returns true when the row set a weight or created new knowledge. A row with an empty
            /// title or content returns false, and so does a row whose knowledge already exists for
            /// the matched goods. Only rows whose goods title matches no goods are copied to
            /// failList, with the reason put in front.
            /// </summary>
            private static bool ImportOneZskfKnowledge(List<string> row, string mainNick, List<List<string>> failList, List<GoodsInfoBasic> gilist, List<EaseTalkEntityBase> modifiedList)
            {
                bool isok = false;
                OneZskfKnowledge oneKn = new OneZskfKnowledge(row);
                string failReason = null;
                if (string.IsNullOrEmpty(oneKn.Title))
                {
                    failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500422);
                }
                else if (string.IsNullOrEmpty(oneKn.Content))
                {
                    failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500438);
                }
                else
                {
                    // Weight rows skip the title lookup, because CheckIsWeight takes the numiid
                    // from the title itself. The last argument is 0 here, where the EaseTalk
                    // importers pass the row's ManualWeightSetTime.
                    if (oneKn.IsWeight)
                    {
                        GoodsWeightManager.SetManualWeightKgInner(mainNick, oneKn.Numiid, oneKn.WeightKg, modifiedList, 0);
                        isok = true;
                    }
                    else
                    {
                        GoodsInfoBasic gi = GetGoodsInfo(oneKn.GoodsTitle, gilist);
                        if (gi == null)
                        {
                            failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500454);
                            // The reason goes at index 0, so the row's cells line up under header2
                            // in the error file.
                            List<string> olist = row.xClone();
                            olist.Insert(0, failReason);
                            failList.Add(olist);
                        }
                        else if (!IsKnowledgeExist(gi.NumIid, oneKn, mainNick))
                        {
                            CreateKnowledge(oneKn, mainNick, gi.NumIid, modifiedList);
                            isok = true;
                        }
                    }
                }
                return isok;
            }

            /// <summary>
            /// Linear search for the first goods whose Title equals the goods title exactly. The
            /// row side was trimmed by OneZskfKnowledge and the goods side is compared as stored,
            /// so when two goods share a title the earlier one in gilist wins.
            /// </summary>
            private static GoodsInfoBasic GetGoodsInfo(string goodsTitle, List<GoodsInfoBasic> gilist)
            {
                foreach (var gi in gilist)
                {
                    if (gi.Title == goodsTitle) return gi;
                }
                return null;
            }

            /// <summary>
            /// Creates an entity in the shop's knowledge table and only queues it. It is saved by
            /// the batch update in ImportZskfKnowledgeInner.
            /// </summary>
            private static void CreateKnowledge(OneZskfKnowledge oneKn, string mainNick, long numiid, List<EaseTalkEntityBase> modifiedList)
            {
                GoodsKnowledgeEntity gk = EntityHelper.Create<GoodsKnowledgeEntity>(GoodsKnowledgeManager.GetTableName(mainNick));
                gk.Content = oneKn.Content;
                gk.NumIid = numiid;
                gk.Title = oneKn.Title;
                modifiedList.Add(gk);
            }

            /// <summary>
            /// True when the goods already has knowledge with the same title and the same content
            /// under ordinal string equality, so a repeated row does not add a duplicate.
            /// </summary>
            private static bool IsKnowledgeExist(long numiid, OneZskfKnowledge oneKn, string mainNick)
            {
                bool isok = false;
                List<GoodsKnowledgeEntity> gkelist = GoodsKnowledgeManager.GetDataByNumiidAndSpType(numiid, mainNick, false);
                foreach (GoodsKnowledgeEntity gke in gkelist.xSafeForEach())
                {
                    if (gke.Title == oneKn.Title && gke.Content == oneKn.Content)
                    {
                        isok = true;
                        break;
                    }
                }
                return isok;
            }

            /// <summary>
            /// Checks only row 1: it must have exactly three cells, and their joined text must
            /// equal a fixed expected header. A file with fewer than two rows throws on the index,
            /// which is logged and treated as not OK.
            /// </summary>
            private static bool IsZskfKnowledgeFileOk(List<List<string>> csvlist)
            {
                bool isok = false;
                try
                {
                    List<string> row1 = csvlist[1];
                    if (row1.Count == 3 && row1.xToCsvStringWithoutEscape() == vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500486))
                    {
                        isok = true;
                    }
                }
                catch (Exception ex)
                {
                    ErenLib.Log.Exception(ex, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500518), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470622));
                }
                return isok;
            }

            /// <summary>
            /// One Zskf row, with every cell trimmed. A row with fewer than three cells throws in
            /// the constructor, and the row loop's catch then logs it.
            /// </summary>
            class OneZskfKnowledge
            {
                public string GoodsTitle;
                public string Title;
                public string Content;
                public double WeightKg;
                public bool IsWeight;
                public long Numiid;

                public OneZskfKnowledge(List<string> row)
                {
                    GoodsTitle = row[0].Trim();
                    Title = row[1].Trim();
                    Content = row[2].Trim();
                    IsWeight = CheckIsWeight(out Numiid, out string gt);
                    if (IsWeight)
                    {
                        GoodsTitle = gt;
                        WeightKg = Convert.ToDouble(Content) / 1000.0;
                    }
                }

                /// <summary>
                /// A row is a weight row when its title starts with a fixed prefix, the title after
                /// its first three characters is all digits, and the goods title ends with those
                /// digits. Example: that tail is "12345" and the goods title is "Red shirt_12345";
                /// the numiid becomes 12345 and the goods title becomes the first 15 - 1 - 5 = 9
                /// characters, "Red shirt", with one separator character dropped.
                /// </summary>
                private bool CheckIsWeight(out long numiid, out string goodsTitle)
                {
                    bool ret = false;
                    numiid = 0;
                    goodsTitle = null;

                    if (Title.StartsWith(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(504352)))
                    {
                        string num = Title.Substring(3);
                        if (num.xIsAllNumberChar() && GoodsTitle.EndsWith(num))
                        {
                            ret = true;
                            numiid = Convert.ToInt64(num);
                            goodsTitle = GoodsTitle.Substring(0, GoodsTitle.Length - 1 - num.Length);
                        }
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// Imports the EaseTalk V2 layout, where rows 0 to 2 are header rows and data starts at row
        /// 3. If row 1's first cell is this shop's nick, rows are matched by numiid and entity id.
        /// Otherwise rows are mapped onto this shop's goods through their SKU outer ids.
        /// </summary>
        class EaseTalkImporterV2
        {
            /// <summary>
            /// The V2 header must begin with this many columns, and each same-shop row is cut to
            /// this many cells, so extra columns are ignored.
            /// </summary>
            private const int MaxColumns = 7;
            private const bool DontRealImport = false;

            /// <summary>
            /// One goods item with its outer ids. The same instance is added to the set of each of
            /// its outer ids, and the length of OuterIds feeds the match score in
            /// GetNumiidByOuterIdInner.
            /// </summary>
            private class NumiidAndOuterIds
            {
                public long Numiid;
                public string[] OuterIds;
            }

            /// <summary>
            /// Match score for one candidate numiid: the lower the Count, the closer the match.
            /// </summary>
            private class NumiidAndCount
            {
                public long Numiid;
                public int Count;
            }

            /// <summary>
            /// Checks the header, then takes the same-shop or the other-shop path. Any exception,
            /// including an index error from a short file, is turned into an error result by
            /// ReportImportError and handed to the callback.
            /// </summary>
            public static void ImportEaseTalkKnowledge(List<List<string>> csvlist, string mainNick, string imgDir, string errfn, Action<ImportResult> callback)
            {
                try
                {
                    if (!CheckHeader(csvlist, mainNick))
                    {
                        callback?.Invoke(new ImportResult() { ErrDesc = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500300) });
                    }
                    else
                    {
                        // Row 1's first cell holds the nick of the shop the file came from.
                        // Comparing it with mainNick chooses between updating by entity id and
                        // remapping by outer ids.
                        bool isMyShop = csvlist[1][0] == mainNick;
                        if (isMyShop)
                        {
                            // The same-shop import runs inside this callback and reports through
                            // it. Its exceptions become an error result instead of escaping.
                            BasicGoodsInfoManager.UseAllGoodsInfo(mainNick, (gilist, b) =>
                            {
                                ImportResult result;
                                try
                                {
                                    result = ImportSameShopKn(csvlist, mainNick, imgDir, errfn);
                                }
                                catch (Exception ex)
                                {
                                    result = ReportImportError(ex);
                                }
                                callback?.Invoke(result);
                            }, true);
                        }
                        else
                        {
                            // The other-shop path takes this shop's goods, with their SKUs, from
                            // AdvanceGoodsInfoDownloader.GetGoodsDictFromFile and runs
                            // synchronously.
                            Dictionary<long, GoodsInfoAdvance> dict = AdvanceGoodsInfoDownloader.GetGoodsDictFromFile(mainNick);
                            ImportResult result = ImportOtherShopKn(csvlist, mainNick, imgDir, errfn, dict);
                            callback?.Invoke(result);
                        }
                    }
                }
                catch (Exception ex)
                {
                    callback?.Invoke(ReportImportError(ex));
                }
            }

            /// <summary>
            /// Imports rows from another shop's export. Each row for which IsEmptyRow returns false
            /// can produce knowledge for several of this shop's goods, one per matched numiid, so
            /// ImportCount can be larger than the number of rows.
            /// </summary>
            private static ImportResult ImportOtherShopKn(List<List<string>> csvlist, string mainNick, string imgDir, string errfn, Dictionary<long, GoodsInfoAdvance> dict)
            {
                List<List<string>> failList = new List<List<string>>();
                List<EaseTalkEntityBase> modifiedList = new List<EaseTalkEntityBase>();
                int count = 0;
                // The outer-id lookups are built once for the whole file, not once per row.
                var outIdToNia = GetOutIdToNia(dict, mainNick, out Dictionary<long, NumiidAndOuterIds> idToOuterIds);
                for (int i = 3; i < csvlist.Count; i++)
                {
                    var row = csvlist[i];
                    try
                    {
                        if (!IsEmptyRow(row))
                        {
                            count += ImportOneEaseTalkKnowledgeFromOtherShop(row, imgDir, mainNick, failList, modifiedList, outIdToNia, idToOuterIds);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErenLib.Log.Exception(ex, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500614), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470622));
                    }
                }

                DbHelper.UpdateEntities(modifiedList.ToArray());

                if (failList.Count > 0)
                {
                    // The error header reuses the expected V2 header, split on commas, with a
                    // reason column put in front to match the failed rows.
                    string[] hs = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(467466).Split(',');
                    List<string> header2 = new List<string>(hs);
                    header2.Insert(0, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500374));
                    failList.Insert(0, header2);
                    // Written directly, without WriteCsvFile's retry prompt. A write error here
                    // reaches ImportEaseTalkKnowledge's catch after the database update has
                    // already been made.
                    CsvFileHelper.WriteCsvFile(failList, errfn);
                }
                // TotalRowCount counts every row after the three header rows, skipped rows
                // included.
                return new ImportResult() { FailCount = failList.Count - 1, ImportCount = count, ErrFileName = errfn, TotalRowCount = csvlist.Count - 3 };
            }


            /// <summary>
            /// Builds two lookups from this shop's goods: each outer id to the set of goods that
            /// use it, and each numiid to its NumiidAndOuterIds. SKU outer ids from the downloaded
            /// goods go in first. Each basic goods item with a non-empty OuterId is then added and
            /// replaces the numiid entry, so for those goods the second lookup lists only that
            /// single outer id.
            /// </summary>
            private static Dictionary<string, HashSet<NumiidAndOuterIds>> GetOutIdToNia(Dictionary<long, GoodsInfoAdvance> numiidDict, string mainNick,
                out Dictionary<long, NumiidAndOuterIds> numiidInfoDict)
            {
                Dictionary<string, HashSet<NumiidAndOuterIds>> outIdDict = new Dictionary<string, HashSet<NumiidAndOuterIds>>();
                numiidInfoDict = new Dictionary<long, NumiidAndOuterIds>();
                foreach (GoodsInfoAdvance gia in numiidDict.Values)
                {
                    if (gia.Skus.xIsNullOrEmpty() == false)
                    {
                        NumiidAndOuterIds nio = new NumiidAndOuterIds() { Numiid = gia.NumIid, OuterIds = gia.Skus.Select(x => x.OuterId).ToArray() };
                        foreach (var sku in gia.Skus.xSafeForEach())
                        {
                            string outid = sku.OuterId;
                            // SKUs without an outer id are not indexed, but they are still counted
                            // in nio.OuterIds, which was built from every SKU.
                            if (outid == null) continue;
                            if (!outIdDict.ContainsKey(outid))
                            {
                                outIdDict[outid] = new HashSet<NumiidAndOuterIds>();
                            }
                            outIdDict[outid].Add(nio);
                        }
                        numiidInfoDict[gia.NumIid] = nio;
                    }
                }

                var bgil = BasicGoodsInfoManager.GetDataByTitle(mainNick, false);
                foreach (var bgi in bgil.xSafeForEach())
                {
                    string outid = bgi.OuterId;
                    if (!string.IsNullOrEmpty(outid))
                    {
                        if (!outIdDict.ContainsKey(outid))
                        {
                            outIdDict[outid] = new HashSet<NumiidAndOuterIds>();
                        }
                        NumiidAndOuterIds nio = new NumiidAndOuterIds() { Numiid = bgi.NumIid, OuterIds = new string[] { bgi.OuterId } };
                        outIdDict[outid].Add(nio);
                        numiidInfoDict[bgi.NumIid] = nio;
                    }
                }


                return outIdDict;
            }

            /// <summary>
            /// Maps one row to the numiids its outer ids match best and imports the knowledge for
            /// each one. The same record is reused with NumIid set to each target in turn, so the
            /// row's own numiid column only has to parse. Returns how many targets got knowledge or
            /// a weight.
            /// </summary>
            private static int ImportOneEaseTalkKnowledgeFromOtherShop(List<string> row, string imgDir, string mainNick,
                List<List<string>> failList, List<EaseTalkEntityBase> modifiedList,
                Dictionary<string, HashSet<NumiidAndOuterIds>> outidDict, Dictionary<long, NumiidAndOuterIds> dict)
            {
                int count = 0;
                try
                {
                    ErenKnowledgeV2 ek = new ErenKnowledgeV2(row, imgDir);
                    var numiids = GetOutidCsvToNumiids(ek.OuterIdCsv, outidDict, dict);
                    foreach (var numiid in numiids.xSafeForEach())
                    {
                        ek.NumIid = numiid;
                        if (ImportOneEaseTalkKnowledgeFromOtherShop(ek, row, imgDir, mainNick, failList, modifiedList))
                        {
                            count++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Ends here when the numiid column does not parse or the outer ids match no
                    // goods at all. The exception is logged and the row adds zero.
                    ErenLib.Log.Exception(ex, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500652), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470622));
                }
                return count;
            }

            /// <summary>
            /// Same checks as the same-shop path, but with no entity-id lookup. Knowledge is only
            /// ever created here, never updated, and a target that already has identical knowledge
            /// is skipped without being recorded.
            /// </summary>
            private static bool ImportOneEaseTalkKnowledgeFromOtherShop(ErenKnowledgeV2 ek, List<string> row, string imgDir, string mainNick,
                List<List<string>> failList, List<EaseTalkEntityBase> modifiedList)
            {
                bool isok = false;
                if (ek.IsWeight)
                {
                    // A negative weight is rejected with a fixed reason, while zero is accepted.
                    if (ek.WeightKg < 0)
                    {
                        List<string> olist = row.xCopy();
                        olist.Insert(0, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500734));
                        failList.Add(olist);
                    }
                    else
                    {
                        GoodsWeightManager.SetManualWeightKgInner(mainNick, ek.NumIid, ek.WeightKg, modifiedList, ek.ManualWeightSetTime);
                        isok = true;
                    }
                }
                else
                {
                    // Besides the field checks, this confirms that the numiid belongs to this
                    // shop; here that numiid is the remapped target.
                    string failReason = ek.CheckNotNullAndRealityAndReturnFailReason(imgDir, mainNick);
                    if (!string.IsNullOrEmpty(failReason))
                    {
                        List<string> olist = row.xCopy();
                        olist.Insert(0, failReason);
                        failList.Add(olist);
                    }
                    else if (!IsKnowledgeExist(ek, mainNick))
                    {
                        CreateKnowledge(ek, mainNick, modifiedList);
                        isok = true;
                    }
                }

                return isok;
            }

            /// <summary>
            /// Splits the row's outer-id text on commas, trims each id, drops empty ones and
            /// removes duplicates. When no ids are left an empty set comes back, and the row
            /// imports nothing without any error.
            /// </summary>
            private static HashSet<long> GetOutidCsvToNumiids(string outidCsv, Dictionary<string, HashSet<NumiidAndOuterIds>> outidDict, Dictionary<long, NumiidAndOuterIds> dict)
            {
                HashSet<long> ret = new HashSet<long>();
                if (!String.IsNullOrEmpty(outidCsv))
                {
                    IEnumerable<string> outids = outidCsv.xSplitByComma()
                        .Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x));
                    HashSet<string> outidSet = HashSetEx.Create(outids);
                    if (outidSet.Count > 0)
                    {
                        ret = GetNumiidByOuterIdInner(outidSet, outidDict, dict);
                    }
                }
                return ret;
            }


            /// <summary>
            /// Scores each candidate by how far its outer ids differ from the row's: count = row
            /// ids + candidate ids - 2 × shared ids, which is the size of the symmetric difference
            /// when neither side repeats an id. Every candidate with the lowest score is returned.
            /// Example: row {A,B}; X has {A,B,C}, so 2+3-4=1; Y has {A}, so 2+1-2=1; Z has {A,B},
            /// so 0. Only Z is returned, and without Z both X and Y would be.
            /// </summary>
            private static HashSet<long> GetNumiidByOuterIdInner(HashSet<string> outerIds,
                Dictionary<string, HashSet<NumiidAndOuterIds>> outidDict, Dictionary<long, NumiidAndOuterIds> numiidDict)
            {
                HashSet<long> ret = new HashSet<long>();
                Dictionary<long, int> numiidDup = new Dictionary<long, int>();
                foreach (var outid in outerIds)
                {
                    // Only goods that share at least one of the row's outer ids become candidates.
                    // numiidDup counts how many of the row's ids each candidate shares.
                    HashSet<NumiidAndOuterIds> nioSet = outidDict.xTryGetValue(outid, null);
                    foreach (var nio in nioSet.xSafeForEach())
                    {
                        long pzid = nio.Numiid;
                        int origCount = numiidDup.xTryGetValue(pzid, 0);
                        numiidDup[pzid] = origCount + 1;
                    }
                }

                List<NumiidAndCount> list = new List<NumiidAndCount>();
                foreach (var kv in numiidDup)
                {
                    var numiid = kv.Key;
                    var dupCount = kv.Value;
                    int count = outerIds.Count + (numiidDict.xTryGetValue(numiid, null)?.OuterIds?.Length ?? 0) - dupCount * 2;
                    // The assertion holds when a candidate's outer-id list contains every id it
                    // was indexed under.
                    Util.Assert(count >= 0);
                    list.Add(new NumiidAndCount() { Count = count, Numiid = numiid });
                }

                list.Sort((l, r) => l.Count.CompareTo(r.Count));

                // With no candidate at all the list is empty and this index throws. The caller
                // logs the exception.
                int topCount = list[0].Count;
                foreach (var nc in list)
                {
                    if (nc.Count == topCount)
                    {
                        ret.Add(nc.Numiid);
                    }
                    else break;
                }

                return ret;
            }

            /// <summary>
            /// Imports rows exported from this same shop. Each row is cut to its first seven cells
            /// and then created, updated or recognised as already existing. Rejected rows are
            /// collected with their reason, including rows that IsEmptyRow reports.
            /// </summary>
            private static ImportResult ImportSameShopKn(List<List<string>> csvlist, string mainNick, string imgDir, string errfn)
            {
                List<List<string>> failList = new List<List<string>>();
                List<EaseTalkEntityBase> modifiedList = new List<EaseTalkEntityBase>();
                int count = 0;
                int totalRowCount = 0;
                int existCount = 0;
                for (int i = 3; i < csvlist.Count; i++)
                {
                    List<string> row = csvlist[i];
                    try
                    {
                        // Cutting rows to MaxColumns keeps the error-file rows aligned with the
                        // seven-column header.
                        List<string> ns = row.Take(MaxColumns).ToList();

                        bool isExist = false;
                        string failReason = ImportOneEaseTalkKnowledgeSameShop(ns, imgDir, mainNick, modifiedList, out isExist);
                        if (string.IsNullOrEmpty(failReason))
                        {
                            // A successful row counts either as existing, when nothing changed, or
                            // as imported, when it was created, updated or set a weight.
                            if (isExist) existCount++; else count++;
                        }
                        else
                        {
                            AddFailReasonAndAddToList(ns, failList, failReason);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception that escapes a row is logged, and the row counts nowhere:
                        // neither imported nor failed.
                        ErenLib.Log.Exception(ex, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500802), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470622));
                    }
                }

                DbHelper.UpdateEntities(modifiedList.ToArray());

                if (failList.Count > 0)
                {
                    string[] hs = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(467466).Split(',');
                    List<string> header2 = new List<string>(hs);
                    header2.Insert(0, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500374));
                    failList.Insert(0, header2);
                    CsvFileHelper.WriteCsvFile(failList, errfn);
                }
                return new ImportResult() { FailCount = failList.Count - 1, ImportCount = count, ErrFileName = errfn, ExistCount = existCount, TotalRowCount = csvlist.Count - 3 };
            }

            /// <summary>
            /// Returns true only when columns 0 and 1 both hold non-blank text and every later
            /// column is blank or absent. If column 0 or column 1 is blank the result is false. A
            /// row with fewer than two cells throws.
            /// </summary>
            private static bool IsEmptyRow(List<string> row)
            {
                bool isempty = false;
                if (!String.IsNullOrWhiteSpace(row[0]) && !String.IsNullOrWhiteSpace(row[1]))
                {
                    isempty = true;
                    for (int i = 2; i < row.Count; i++)
                    {
                        if (!String.IsNullOrWhiteSpace(row[i]))
                        {
                            isempty = false;
                            break;
                        }
                    }
                }
                return isempty;
            }

            /// <summary>
            /// Returns null on success and a reason otherwise, and isExist separates an unchanged
            /// row from a change. The checks run in this order: IsEmptyRow, weight rows, field and
            /// numiid checks, then the lookup by EntityId. An exception is logged, and the reason
            /// set up to that point is returned.
            /// </summary>
            private static String ImportOneEaseTalkKnowledgeSameShop(List<string> row, string imgDir, string mainNick, List<EaseTalkEntityBase> modifiedList, out bool isExist)
            {
                string failReason = null;
                isExist = false;

                try
                {
                    if (IsEmptyRow(row))
                    {
                        failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500838);
                        return failReason;
                    }
                    ErenKnowledgeV2 ek = new ErenKnowledgeV2(row, imgDir);
                    // Weight rows bypass every knowledge check, the numiid ownership check
                    // included.
                    if (ek.IsWeight)
                    {
                        if (ek.WeightKg < 0)
                        {
                            failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500734);
                            return failReason;
                        }
                        else
                        {
                            GoodsWeightManager.SetManualWeightKgInner(mainNick, ek.NumIid, ek.WeightKg, modifiedList, ek.ManualWeightSetTime);
                            return null;
                        }
                    }

                    failReason = ek.CheckNotNullAndRealityAndReturnFailReason(imgDir, mainNick);
                    if (!String.IsNullOrEmpty(failReason))
                    {
                        return failReason;
                    }

                    // A row whose EntityId matches nothing is created as new, unless identical
                    // knowledge already exists for its numiid, in which case it counts as
                    // existing.
                    GoodsKnowledgeEntity gk = GoodsKnowledgeManager.GetDataByEntityID(ek.EntityId, mainNick);
                    if (gk == null)
                    {
                        if (!IsKnowledgeExist(ek, mainNick))
                        {
                            CreateKnowledge(ek, mainNick, modifiedList);
                            return null;
                        }
                        else
                        {
                            isExist = true;
                            return null;
                        }
                    }

                    // Same title and same content means only a changed image turns the row into an
                    // update; otherwise it counts as existing. Content is compared with xIsEqual
                    // and Title with ==.
                    if (gk.Title == ek.Title && gk.Content.xIsEqual(ek.Content))
                    {
                        if (CheckIsKnowledgeImageFileChanged(gk, ek))
                        {
                            UpdateKnowledge(gk, ek, true, modifiedList);
                            return null;
                        }
                        else
                        {
                            isExist = true;
                            return null;
                        }
                    }
                    else
                    {
                        // The title or content changed, so the entity is updated, and the image is
                        // replaced only if it differs.
                        UpdateKnowledge(gk, ek, CheckIsKnowledgeImageFileChanged(gk, ek), modifiedList);
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    ErenLib.Log.Exception(ex, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500850), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470622));
                }

                return failReason;
            }

            private static void AddFailReasonAndAddToList(List<string> row, List<List<string>> failList, string failReason)
            {
                List<string> olist = row.xCopy();
                olist.Insert(0, failReason);
                failList.Add(olist);
            }

            /// <summary>
            /// Decides whether the stored image must be replaced. It counts as changed when exactly
            /// one side has an image, or when both do and IsTwoFileEqual reports the stored file
            /// and the new file as different. When neither side has an image, nothing changed.
            /// </summary>
            private static bool CheckIsKnowledgeImageFileChanged(GoodsKnowledgeEntity gk, ErenKnowledgeV2 ek)
            {
                bool ret = false;
                if (string.IsNullOrEmpty(gk.ImgFileName))
                {
                    if (string.IsNullOrEmpty(ek.ImgFullName))
                    {
                        ret = false;
                    }
                    else
                    {
                        ret = true;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(ek.ImgFullName))
                    {
                        ret = true;
                    }
                    else
                    {
                        ret = !GoodsKnowledgeImageHelper.GetImageFullNameFromRight(gk.ImgFileName).IsTwoFileEqual(ek.ImgFullName);
                    }
                }
                return ret;
            }

            /// <summary>
            /// Row 2 must have at least seven cells, and its first seven, joined, must equal the
            /// expected V2 header. The error box is shown here, so callers only set ErrDesc.
            /// mainNick is not used here; the shop comparison happens in ImportEaseTalkKnowledge.
            /// </summary>
            private static bool CheckHeader(List<List<string>> csvlist, string mainNick)
            {
                bool rightheader = true;
                if (csvlist[2].Count < MaxColumns || csvlist[2].Take(MaxColumns).ToList().xToCsvStringWithoutEscape() != vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(467466))
                {
                    rightheader = false;
                    MsgBox.Error(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500922));
                }
                return rightheader;
            }

            /// <summary>
            /// Copies the row's values onto the loaded entity and queues it for the batch save.
            /// When the image changed, CheckAndUpdateImage gets the new file and the old stored
            /// name, and its return value replaces ImgFileName.
            /// </summary>
            private static void UpdateKnowledge(GoodsKnowledgeEntity gk, ErenKnowledgeV2 ek, bool isFileChanged, List<EaseTalkEntityBase> modifiedList)
            {
                if (isFileChanged)
                {
                    gk.ImgFileName = GoodsKnowledgeImageHelper.CheckAndUpdateImage(ek.ImgFullName, gk.ImgFileName);
                }
                gk.Title = ek.Title;
                gk.Content = ek.Content;
                modifiedList.Add(gk);
            }

            /// <summary>
            /// Creates new knowledge for ek.NumIid in the shop's table and queues it. An image is
            /// added through AddNewImage only when the row named one, and the returned name is
            /// stored.
            /// </summary>
            private static void CreateKnowledge(ErenKnowledgeV2 ek, string mainNick, List<EaseTalkEntityBase> modifiedList)
            {
                GoodsKnowledgeEntity gk = EntityHelper.Create<GoodsKnowledgeEntity>(
                    GoodsKnowledgeManager.GetTableName(mainNick));
                gk.Content = ek.Content;
                if (ek.ImgFullName != null)
                {
                    gk.ImgFileName = GoodsKnowledgeImageHelper.AddNewImage(ek.ImgFullName);
                }
                gk.NumIid = ek.NumIid;
                gk.Title = ek.Title;
                modifiedList.Add(gk);
            }

            /// <summary>
            /// True when the numiid already has knowledge equal to the row in title, content and
            /// image.
            /// </summary>
            private static bool IsKnowledgeExist(ErenKnowledgeV2 ek, string mainNick)
            {
                bool isok = false;
                List<GoodsKnowledgeEntity> gkelist = GoodsKnowledgeManager.GetDataByNumiidAndSpType(ek.NumIid, mainNick, false);
                foreach (GoodsKnowledgeEntity gke in gkelist.xSafeForEach())
                {
                    if (CheckIsKnowledgeExist(gke, ek))
                    {
                        isok = true;
                        break;
                    }
                }
                return isok;
            }

            private static bool CheckIsKnowledgeExist(GoodsKnowledgeEntity gke, ErenKnowledgeV2 ek)
            {
                return (gke.Title == ek.Title
                        && gke.Content.xIsEqual(ek.Content)
                        && CheckFileExist(gke, ek));
            }

            /// <summary>
            /// The image part of the equality. With no row image, the stored image must be empty
            /// too; with a row image, a stored image must exist and IsTwoFileEqual must report it
            /// equal.
            /// </summary>
            private static bool CheckFileExist(GoodsKnowledgeEntity gke, ErenKnowledgeV2 ek)
            {
                bool isok = false;
                if (ek.ImgFullName == null)
                {
                    isok = string.IsNullOrEmpty(gke.ImgFileName);
                }
                else
                {
                    if (string.IsNullOrEmpty(gke.ImgFileName)) isok = false;
                    else
                    {
                        string fn = GoodsKnowledgeImageHelper.GetImageFullNameFromRight(gke.ImgFileName);
                        isok = fn.IsTwoFileEqual(ek.ImgFullName);
                    }

                }
                return isok;
            }

            /// <summary>
            /// One V2 row: column 0 numiid, 1 outer ids, 2 goods name, 3 title, 4 content, 5 image
            /// file name relative to imgDir, 6 entity id. Convert.ToInt64 throws for a non-numeric
            /// numiid, and a row with fewer than seven cells throws on the index.
            /// </summary>
            class ErenKnowledgeV2
            {
                public long NumIid;
                public string GoodsName;
                public string Title;
                public string Content;
                public string ImgFullName;
                public string EntityId;
                public string OuterIdCsv;
                public bool IsWeight;
                public double WeightKg;
                public long ManualWeightSetTime;

                public ErenKnowledgeV2(List<string> row, string imgDir)
                {
                    NumIid = Convert.ToInt64(row[0]);
                    SetOuterIdCsv(row[1]);
                    GoodsName = row[2]?.Trim();
                    Title = row[3]?.Trim();
                    Content = row[4]?.Trim();
                    // There is no image path when the cell is empty or the image folder was
                    // absent.
                    ImgFullName = (string.IsNullOrEmpty(row[5]) || string.IsNullOrEmpty(imgDir)) ? null : Path.Combine(imgDir, row[5]);
                    EntityId = row[6];
                    // A fixed title marks a weight row. Content is then used as WeightKg directly,
                    // with no scaling, unlike the Zskf path, which divides by 1000. The entity-id
                    // column carries ManualWeightSetTime, which is -1 when that column is empty,
                    // and EntityId is then cleared.
                    IsWeight = Title == vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(499576);
                    if (IsWeight)
                    {
                        WeightKg = Misc.ConvertEx.ToDoubleSafe(Content);
                        if (string.IsNullOrEmpty(EntityId)) ManualWeightSetTime = -1;
                        else ManualWeightSetTime = Misc.ConvertEx.ToInt64Safe(EntityId);
                        EntityId = "";
                    }
                }

                /// <summary>
                /// Normalises the outer-id cell by splitting it on commas, sorting, and joining
                /// again, so the same ids in any order give the same text. Empty input gives an
                /// empty string.
                /// </summary>
                private void SetOuterIdCsv(string outids)
                {
                    if (string.IsNullOrEmpty(outids))
                    {
                        OuterIdCsv = "";
                    }
                    else
                    {
                        string[] outidarr = outids.xSplitByComma();
                        OuterIdCsv = outidarr.OrderBy(x => x).xToString(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(33530), true);
                    }
                }


                /// <summary>
                /// Returns the reason the row cannot be imported, or null. Later checks overwrite
                /// earlier ones: an image problem replaces a missing-title or missing-content
                /// reason, and the numiid check runs only if nothing failed before it. For V2 rows
                /// ImgFullName is already null when imgDir is null, so the imgDir_OBSOLETE branch
                /// only matters for callers that set a path anyway.
                /// </summary>
                internal string CheckNotNullAndRealityAndReturnFailReason(string imgDir_OBSOLETE, string mainNick)
                {
                    string failReason = null;
                    if (string.IsNullOrEmpty(Title))
                    {
                        failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500422);
                    }
                    else if (string.IsNullOrEmpty(Content) && string.IsNullOrEmpty(ImgFullName))
                    {
                        failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(504362);
                    }

                    if (!string.IsNullOrEmpty(ImgFullName))
                    {
                        if (imgDir_OBSOLETE == null)
                        {
                            failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(504388);
                        }
                        else
                        {
                            if (!File.Exists(ImgFullName))
                            {
                                failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(504388);
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(failReason))
                    {
                        if (!BasicGoodsInfoManager.CheckNumiidIsRealityForUpdateFromWebPage(mainNick, NumIid))
                        {
                            failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(504412);
                        }
                    }
                    return failReason;
                }
            }
        }

        /// <summary>
        /// Imports the older six-column EaseTalk layout, which must come from this same shop, with
        /// data starting at row 3. Unlike V2, a row with an empty EntityId can only create
        /// knowledge, and updates are saved one entity at a time instead of in the batch.
        /// </summary>
        class EaseTalkImporter
        {
            public static void ImportEaseTalkKnowledge(List<List<string>> csvlist, string mainNick, string imgDir, string errfn, Action<ImportResult> callback)
            {
                try
                {
                    if (!CheckHeader(csvlist, mainNick))
                    {
                        callback?.Invoke(new ImportResult() { ErrDesc = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500300) });
                    }
                    else
                    {
                        BasicGoodsInfoManager.UseAllGoodsInfo(mainNick, (gilist, b) =>
                        {
                            ImportResult result;
                            try
                            {
                                result = ImportInner(csvlist, mainNick, imgDir, errfn);
                            }
                            catch (Exception ex)
                            {
                                // ReportImportError logs and shows the error, and the callback
                                // still receives a result.
                                result = ReportImportError(ex);
                            }
                            callback?.Invoke(result);
                        }, false);
                    }
                }
                catch (Exception ex)
                {
                    callback?.Invoke(ReportImportError(ex));
                }
            }

            /// <summary>
            /// Counts rows that set a weight or created or updated knowledge. Rows for which
            /// IsEmptyRow returns true are skipped and are not counted as failed.
            /// </summary>
            private static ImportResult ImportInner(List<List<string>> csvlist, string mainNick, string imgDir, string errfn)
            {
                List<List<string>> failList = new List<List<string>>();
                List<EaseTalkEntityBase> modifiedList = new List<EaseTalkEntityBase>();
                int count = 0;
                for (int i = 3; i < csvlist.Count; i++)
                {
                    List<string> row = csvlist[i];
                    try
                    {
                        if (!IsEmptyRow(row) && ImportOneEaseTalkKnowledge(row, imgDir, mainNick, failList, modifiedList))
                        {
                            count++;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErenLib.Log.Exception(ex, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470932), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470622));
                    }
                }

                DbHelper.UpdateEntities(modifiedList.ToArray());

                if (failList.Count > 0)
                {
                    // Seven-column error header: the reason first, then the six data columns.
                    List<string> header2 = new List<string>() { vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500374), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500950), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500386), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500398), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500410), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500962), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500980) };
                    failList.Insert(0, header2);
                    CsvFileHelper.WriteCsvFile(failList, errfn);
                }
                // FailCount is the length of failList after its header row was inserted.
                // ErrFileName is filled in whether or not an error file was written.
                return new ImportResult() { FailCount = failList.Count, ImportCount = count, ErrFileName = errfn };
            }

            /// <summary>
            /// Same rule as the V2 IsEmptyRow: true only when columns 0 and 1 hold text and every
            /// later column is blank.
            /// </summary>
            private static bool IsEmptyRow(List<string> row)
            {
                bool isempty = false;
                if (!String.IsNullOrWhiteSpace(row[0]) && !String.IsNullOrWhiteSpace(row[1]))
                {
                    isempty = true;
                    for (int i = 2; i < row.Count; i++)
                    {
                        if (!String.IsNullOrWhiteSpace(row[i]))
                        {
                            isempty = false;
                            break;
                        }
                    }
                }
                return isempty;
            }

            /// <summary>
            /// Returns true when a weight was set or knowledge was created or updated. With an
            /// EntityId that matches nothing, a new entity is created without the duplicate check
            /// that empty EntityIds get. An unchanged existing entity returns false without being
            /// recorded as failed.
            /// </summary>
            private static bool ImportOneEaseTalkKnowledge(List<string> row, string imgDir, string mainNick, List<List<string>> failList, List<EaseTalkEntityBase> modifiedList)
            {
                bool isok = false;
                try
                {
                    // The constructor throws for a non-numeric numiid, and Path.Combine throws
                    // when the row names an image but imgDir is null. Both end in this method's
                    // catch.
                    ErenKnowledge ek = new ErenKnowledge(row, imgDir);
                    if (ek.IsWeight)
                    {
                        if (ek.WeightKg < 0)
                        {
                            List<string> olist = row.xCopy();
                            olist.Insert(0, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500734));
                            failList.Add(olist);
                        }
                        else
                        {
                            GoodsWeightManager.SetManualWeightKgInner(mainNick, ek.NumIid, ek.WeightKg, modifiedList, ek.ManualWeightSetTime);
                            isok = true;
                        }
                    }
                    else
                    {
                        string failReason = ek.CheckNotNullAndRealityAndReturnFailReason(imgDir, mainNick);
                        if (!string.IsNullOrEmpty(failReason))
                        {
                            List<string> olist = row.xCopy();
                            olist.Insert(0, failReason);
                            failList.Add(olist);
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(ek.EntityId))
                            {
                                if (!IsKnowledgeExist(ek, mainNick))
                                {
                                    CreateKnowledge(ek, mainNick, modifiedList);
                                    isok = true;
                                }
                            }
                            else
                            {
                                GoodsKnowledgeEntity gk = GoodsKnowledgeManager.GetDataByEntityID(ek.EntityId, mainNick);
                                if (gk == null)
                                {
                                    CreateKnowledge(ek, mainNick, modifiedList);
                                    isok = true;
                                }
                                else
                                {
                                    if (gk.Title == ek.Title && gk.Content.xIsEqual(ek.Content))
                                    {
                                        if (CheckIsKnowledgeImageFileChanged(gk, ek))
                                        {
                                            // UpdateKnowledge saves the entity at once, while
                                            // CreateKnowledge only queues it for the batch.
                                            UpdateKnowledge(gk, ek, true);
                                            isok = true;
                                        }
                                    }
                                    else
                                    {
                                        UpdateKnowledge(gk, ek, CheckIsKnowledgeImageFileChanged(gk, ek));
                                        isok = true;
                                    }
                                }
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    ErenLib.Log.Exception(ex, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500992), vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(470622));
                }
                return isok;
            }

            /// <summary>
            /// Same change rule as the V2 version, applied to the older record type.
            /// </summary>
            private static bool CheckIsKnowledgeImageFileChanged(GoodsKnowledgeEntity gk, ErenKnowledge ek)
            {
                bool ret = false;
                if (string.IsNullOrEmpty(gk.ImgFileName))
                {
                    if (string.IsNullOrEmpty(ek.ImgFullName))
                    {
                        ret = false;
                    }
                    else
                    {
                        ret = true;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(ek.ImgFullName))
                    {
                        ret = true;
                    }
                    else
                    {
                        ret = !GoodsKnowledgeImageHelper.GetImageFullNameFromRight(gk.ImgFileName).IsTwoFileEqual(ek.ImgFullName);
                    }
                }
                return ret;
            }

            /// <summary>
            /// Row 2 must have exactly six cells matching the old header, and row 1's first cell
            /// must equal mainNick. Each failure shows its own error box, and the second one names
            /// both nicks.
            /// </summary>
            private static bool CheckHeader(List<List<string>> csvlist, string mainNick)
            {
                bool rightheader = true;
                if (csvlist[2].Count != 6 || csvlist[2].xToCsvStringWithoutEscape() != vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(467370))
                {
                    rightheader = false;
                    MsgBox.Error(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500922));
                }
                else if (csvlist[1][0] != mainNick)
                {
                    rightheader = false;
                    MsgBox.Error(string.Format(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(501048), csvlist[1][0], mainNick));
                }
                return rightheader;
            }

            /// <summary>
            /// Copies the row onto the entity and saves it immediately with DbHelper.UpdateEntity,
            /// outside the batch in ImportInner.
            /// </summary>
            private static void UpdateKnowledge(GoodsKnowledgeEntity gk, ErenKnowledge ek, bool isFileChanged)
            {
                if (isFileChanged)
                {
                    gk.ImgFileName = GoodsKnowledgeImageHelper.CheckAndUpdateImage(ek.ImgFullName, gk.ImgFileName);
                }
                gk.Title = ek.Title;
                gk.Content = ek.Content;
                DbHelper.UpdateEntity(gk);
            }

            private static void CreateKnowledge(ErenKnowledge ek, string mainNick, List<EaseTalkEntityBase> modifiedList)
            {
                GoodsKnowledgeEntity gk = EntityHelper.Create<GoodsKnowledgeEntity>(
                    GoodsKnowledgeManager.GetTableName(mainNick));
                gk.Content = ek.Content;
                if (ek.ImgFullName != null)
                {
                    gk.ImgFileName = GoodsKnowledgeImageHelper.AddNewImage(ek.ImgFullName);
                }
                gk.NumIid = ek.NumIid;
                gk.Title = ek.Title;
                modifiedList.Add(gk);
            }

            /// <summary>
            /// Like the V2 check, except that a row image with no stored image counts as existing,
            /// while a stored image with no row image does not.
            /// </summary>
            private static bool IsKnowledgeExist(ErenKnowledge ek, string mainNick)
            {
                bool isok = false;
                List<GoodsKnowledgeEntity> gkelist = GoodsKnowledgeManager.GetDataByNumiidAndSpType(ek.NumIid, mainNick, false);
                foreach (GoodsKnowledgeEntity gke in gkelist.xSafeForEach())
                {
                    if (gke.Title == ek.Title && gke.Content.xIsEqual(ek.Content))
                    {
                        if (string.IsNullOrEmpty(ek.ImgFullName))
                        {
                            isok = string.IsNullOrEmpty(gke.ImgFileName);
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(gke.ImgFileName)) isok = true;
                            else
                            {
                                string fn = GoodsKnowledgeImageHelper.GetImageFullNameFromRight(gke.ImgFileName);
                                isok = fn.IsTwoFileEqual(ek.ImgFullName);
                            }

                        }
                    }
                    if (isok) break;
                }
                return isok;
            }

            /// <summary>
            /// One row of the older layout: column 0 numiid, 1 goods name, 2 title, 3 content, 4
            /// image file name, 5 entity id. Weight rows are read the same way as in
            /// ErenKnowledgeV2.
            /// </summary>
            class ErenKnowledge
            {
                public long NumIid;
                public string GoodsName;
                public string Title;
                public string Content;
                public string ImgFullName;
                public string EntityId;
                public bool IsWeight;
                public double WeightKg;
                public long ManualWeightSetTime;

                public ErenKnowledge(List<string> row, string imgDir)
                {
                    NumIid = Convert.ToInt64(row[0]);
                    GoodsName = row[1]?.Trim();
                    Title = row[2]?.Trim();
                    Content = row[3]?.Trim();
                    // Unlike V2, imgDir is not checked before it is combined with the file name.
                    ImgFullName = string.IsNullOrEmpty(row[4]) ? null : Path.Combine(imgDir, row[4]);
                    EntityId = row[5];
                    IsWeight = Title == vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(499576);
                    if (IsWeight)
                    {
                        WeightKg = Misc.ConvertEx.ToDoubleSafe(Content);
                        if (string.IsNullOrEmpty(EntityId)) ManualWeightSetTime = -1;
                        else ManualWeightSetTime = Misc.ConvertEx.ToInt64Safe(EntityId);
                        EntityId = "";
                    }
                }

                /// <summary>
                /// Same checks and overwrite order as in ErenKnowledgeV2, but with a different
                /// reason when the numiid does not belong to the shop.
                /// </summary>
                internal string CheckNotNullAndRealityAndReturnFailReason(string imgDir_OBSOLETE, string mainNick)
                {
                    string failReason = null;
                    if (string.IsNullOrEmpty(Title))
                    {
                        failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(500422);
                    }
                    else if (string.IsNullOrEmpty(Content) && string.IsNullOrEmpty(ImgFullName))
                    {
                        failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(504362);
                    }

                    if (!string.IsNullOrEmpty(ImgFullName))
                    {
                        if (imgDir_OBSOLETE == null)
                        {
                            failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(504388);
                        }
                        else
                        {
                            if (!File.Exists(ImgFullName))
                            {
                                failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(504388);
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(failReason))
                    {
                        if (!BasicGoodsInfoManager.CheckNumiidIsRealityForUpdateFromWebPage(mainNick, NumIid))
                        {
                            failReason = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(504444);
                        }
                    }
                    return failReason;
                }
            }
        }
    }
}
