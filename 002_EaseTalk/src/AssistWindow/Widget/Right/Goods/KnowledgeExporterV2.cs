/*
 * Writes a shop's goods knowledge entries and manual weight records to a CSV inside a new folder,
 * and copies each knowledge image into an img subfolder. Export asks for a file name and a yes/no
 * choice, while ExportSilently uses a dated desktop path and shows no prompts. Both create the
 * folder and then run ExportInner on a long-running task. ExportInner starts from the header rows
 * of CreateHeaderRows, adds one row per knowledge entry and per weight record, and writes the file
 * once at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.Common;
using EaseTalk.Common.Db;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
	internal partial class KnowledgeExporterV2
	{
		/// <summary>
		/// The column order here matches the order in which ExportInner adds cells to each data
		/// row.
		/// </summary>
		public const string FieldNameCsv = "宝贝id,商家编码(导入到其它店铺时，商家编码相同则认定为同一个宝贝，可留空),宝贝名字(可留空),知识标题,知识内容,知识图片文件名,程序数据(手工输入时留空)";

		public const string AlertNotice = "最初3行的内容请勿改动！！！";

		public const string WeightTitle = "重量千克";

		public static async void Export(string mainNick, Action startExport, Action endExport)
		{
			string fn = ErenLib.Wpf.Extensions.SaveFileDialogEx.GetSaveFilename("Goods_", ".csv", $"{"Goods_"}_{mainNick}_{DateTimeEx.xToDateString(DateTime.Now)}.csv");
			if (string.IsNullOrEmpty(fn))
			{
				return;
			}
			ErenLib.Util.Assert(Path.GetExtension(fn).ToLower() == ".csv", "");
			// Drops the four-character ".csv" checked above, so "D:\Goods_x.csv" gives the folder
			// "D:\Goods_x", and the CSV is later written inside that folder under its own file
			// name.
			string foldername = fn.Substring(0, fn.Length - 4);
			// An earlier export of the same name (its CSV is inside) is removed first, so no stale
			// CSV or images stay beside the new ones; any other folder of that name is kept.
			if (File.Exists(foldername + "\\" + Path.GetFileName(fn)))
			{
				DirectoryEx.DeleteC(foldername, recursive: true);
			}
			Directory.CreateDirectory(foldername);
			string imgDir = foldername + "\\img";
			Directory.CreateDirectory(imgDir);
			startExport?.Invoke();
			string msg = "同时导出店铺商品的商家编码、商品标题！\r\n-----> 第一次操作请勾选，这会非常耗时！！！\r\n\r\n-----> 建议只清单商品知识、价格信息，或仅疏通编码商家内挂商品的价格信息时勾选！";
			// The answer is passed to ExportInner as onlyOnSail, which keeps only goods found in
			// the downloaded basic info.
			bool onSailOnly = MsgBox.Show(msg, null, "勾选", "不用勾选");
			fn = foldername + "\\" + Path.GetFileName(fn);
			// ExportInner catches its own exceptions and returns the number of filled rows, which
			// is reported below; endExport runs only after the task completes.
			int num = await Task.Factory.StartNew<int>(() => KnowledgeExporterV2.ExportInner(fn, mainNick, imgDir, false, onSailOnly), TaskCreationOptions.LongRunning);
			int count = num;
			endExport?.Invoke();
			MsgBox.Show($"导出结束，共{count}条记录。");
		}

		public static async void ExportSilently(string mainNick)
		{
			string fn = $"{PathEx.DeskTopPath}\\Goods_{DateTimeEx.xToDateString(DateTime.Now)}_{mainNick}.csv";
			string foldername = fn.Substring(0, fn.Length - 4);
			// Unlike Export, the dated folder is deleted without any check, so a second silent
			// export on the same day replaces the first.
			DirectoryEx.DeleteC(foldername, recursive: true);
			Directory.CreateDirectory(foldername);
			string imgDir = foldername + "\\img";
			Directory.CreateDirectory(imgDir);
			fn = foldername + "\\" + Path.GetFileName(fn);
			await Task.Factory.StartNew((Func<int>)(() => KnowledgeExporterV2.ExportInner(fn, mainNick, imgDir, true)), TaskCreationOptions.LongRunning);
		}

		/// <summary>
		/// Builds three rows: a notice, the shop nick, and the column names. Data rows are appended
		/// after them, and the body of the file starts at the fourth line.
		/// </summary>
		public static List<List<string>> CreateHeaderRows(string mainNick)
		{
			List<List<string>> list = new List<List<string>>();
			list.Add(new List<string> { AlertNotice });
			list.Add(new List<string> { mainNick });
			list.Add(new List<string>("宝贝id,商家编码(导入到其它店铺时，商家编码相同则认定为同一个宝贝，可留空),宝贝名字(可留空),知识标题,知识内容,知识图片文件名,程序数据(手工输入时留空)".Split(',')));
			return list;
		}

		private static int ExportInner(string fn, string mainNick, string imgDir, bool silence = false, bool onlyOnSail = false)
		{
			int count = 0;
			try
			{
				DbSyner.VerifyIsOkAssertWhenNot(false);
				List<List<string>> rslt = CreateHeaderRows(mainNick);
				// Sorting by NumIid descending keeps the several knowledge entries of one item on
				// adjacent rows.
				List<GoodsKnowledgeEntity> kList = DbHelper.GetAllRecord<GoodsKnowledgeEntity>(mainNick, null, true)?.OrderByDescending((GoodsKnowledgeEntity x) => x.NumIid).ToList();
				Dictionary<long, GoodsInfoBasic> basicDict;
				// basicDict is filled through the out parameter and later serves as the set of
				// goods kept when onlyOnSail is set.
				Dictionary<long, GoodsInfoAdvance> advDict = AdvanceGoodsInfoDownloader.DownloadGoodsVariation(kList, mainNick, out basicDict);
				foreach (GoodsKnowledgeEntity k in kList.xSafeForEach())
				{
					if (onlyOnSail && !basicDict.ContainsKey(k.NumIid))
					{
						continue;
					}
					List<string> tmplist = new List<string>();
					// count grows only inside this callback, but tmplist is added to rslt in any
					// case.
					BasicGoodsInfoManager.UseGoodsInfoByNumiid(k.NumIid, mainNick, delegate(GoodsInfoBasic a)
					{
						tmplist.Add(k.NumIid.ToString());
						tmplist.Add(GetOuterId(a, advDict));
						tmplist.Add(a?.Title);
						tmplist.Add(k.Title);
						tmplist.Add(k.Content);
						tmplist.Add(k.ImgFileName);
						tmplist.Add(k.EntityId);
						count++;
					});
					rslt.Add(tmplist);
					if (!string.IsNullOrEmpty(k.ImgFileName))
					{
						GoodsKnowledgeImageHelper.CopyImageToDir(k.ImgFileName, imgDir);
					}
				}
				List<GoodsWeightEntity2> wlist = GoodsWeightManager.GetEntities(mainNick);
				foreach (GoodsWeightEntity2 w in wlist.xSafeForEach())
				{
					if (!onlyOnSail || basicDict.ContainsKey(w.NumIid))
					{
						List<string> tmplist2 = new List<string>();
						BasicGoodsInfoManager.UseGoodsInfoByNumiid(w.NumIid, mainNick, delegate(GoodsInfoBasic a)
						{
							// When no basic info exists, the weight row stays empty but is still
							// added to rslt below.
							if (a != null)
							{
								tmplist2.Add(a.NumIid.ToString());
								tmplist2.Add(GetOuterId(a, advDict));
								tmplist2.Add(a?.Title);
								// Weight rows reuse the knowledge columns: the title column holds
								// this label, the content column holds the kilograms, and the
								// program-data column holds the time the weight was set.
								tmplist2.Add("重量千克");
								tmplist2.Add(((GoodsWeightEntity)w).ManualWeightKg.ToString());
								tmplist2.Add("");
								tmplist2.Add(((GoodsWeightEntity)w).ManualWeightSetTime.ToString());
								count++;
							}
						});
						rslt.Add(tmplist2);
					}
				}
				CsvFileHelper.WriteCsvFile(rslt, fn);
			}
			catch (Exception ex)
			{
				// Any failure skips writing the CSV, and the rows counted so far are still
				// returned. Silent exports only log the error.
				Log.Exception(ex);
				if (!silence)
				{
					MsgBox.ShowError("导出出错：" + ex.Message);
				}
			}
			return count;
		}

		private static string GetOuterId(GoodsInfoBasic bgi, Dictionary<long, GoodsInfoAdvance> advDict)
		{
			// Uses the basic OuterId when it is set, and otherwise falls back to AllSkuId from the
			// advance info for that NumIid. Returns "" when bgi is null or no advance entry
			// exists.
			string outerId = "";
			if (bgi != null)
			{
				if (string.IsNullOrEmpty(bgi.OuterId))
				{
					if (advDict.ContainsKey(bgi.NumIid))
					{
						GoodsInfoAdvance adv = advDict[bgi.NumIid];
						outerId = adv.AllSkuId();
					}
				}
				else
				{
					outerId = bgi.OuterId;
				}
			}
			return outerId;
		}
	}
}
