/*
 * Rewrites OCR-produced Statement objects using the row and column regions of a
 * ChatRegionAnalyzeResult, inserting emoji text into lines and recording buyer or seller row
 * features. FixStatements finds speaker rows, sorts them by RowOrder and pairs them from the end
 * with the statements from the end. The rows after each speaker row, up to the next speaker row,
 * are that statement's content. FixEmojiForOneStatement splits the statement's OriText into lines,
 * and for each emoji row FixEmojiOfOneRow finds the matching line with a cursor that only moves
 * forward, then inserts 【OCR text】 at a space. Exceptions inside the emoji fix are logged, not
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using ErenLib;
using ErenLib.Extensions;
using EaseTalk.HistoryChatRecord;
using EaseTalk;
using EaseTalk.FenraTro.ChatDeskNs.Component;
namespace EaseTalk.QnOcr {
	/// <summary>
	/// 使用从OCR引擎未能获取到的额外信息来修正 Statement 对象的数据
	/// </summary>
	static class ClipboardStatementFixer {
		/// <summary>
		/// 根据聊天内容区域分析结果，修正 Statement 对象的数据
		/// </summary>
		/// <param name="rar"></param>
		/// <param name="stats"></param>
		internal static void FixStatements(ChatRegionAnalyzeResult rar, List<EaseTalk.HistoryChatRecord.Statement> stats) {
			var speakerRows = GetSpeakerRows(rar);
			if(!speakerRows.xIsNullOrEmpty()) {
				// The backward pairing below relies on ascending order, since
				// GetSpeakerRowsByCache returns rows last-first.
				speakerRows.Sort((l, r) => l.RowOrder.CompareTo(r.RowOrder));

				int nextSpeakerRowOrder = rar.RowRegions.Count;
				// Example: 10 rows with speaker rows 2 and 6 and three statements: i=0 pairs row 6
				// with stats[2] over content rows 7..9, and i=1 pairs row 2 with stats[1] over
				// rows 3..5. stats[0] is left as is.
				for(int i = 0; i < speakerRows.Count && i < stats.Count; ++i) {
					var speakerRow = speakerRows[speakerRows.Count - i - 1];
					var stat = stats[stats.Count - i - 1];
					stats[stats.Count - i - 1] = FixEmojiForOneStatement(rar, speakerRow.RowOrder + 1, nextSpeakerRowOrder, stat);
					nextSpeakerRowOrder = speakerRow.RowOrder;
					// Equals the value nextSpeakerRowOrder had before this pass: the previously
					// handled, later speaker row, or the row count on the first pass.
					var endRowOrder = i > 0 ? speakerRows[speakerRows.Count - i].RowOrder : rar.RowRegions.Count;
					QnChatOcrManager.RowsOfOneStatement rows = QnChatOcrManager.CreateRowsOfOneStatement(speakerRow.RowOrder, endRowOrder, rar);
					// The role comes from the statement before the emoji fix.
					if(stat.SpeakerRole == EaseTalk.HistoryChatRecord.Statement.Role.Buyer) {
						QnChatOcrManager.SaveBuyerFeature(rows);
					}
					else if(stat.SpeakerRole == EaseTalk.HistoryChatRecord.Statement.Role.Seller) {
						QnChatOcrManager.SaveSellerFeature(rows);
					}
				}
			}
		}

		/// <summary>
		/// 根据 OCR 内容区域分析结果，修正指定 Statement 对象所的原始文本
		/// </summary>
		/// <param name="rar"></param>
		/// <param name="startIdx"></param>
		/// <param name="endIdx"></param>
		/// <param name="s"></param>
		/// <returns></returns>
		private static EaseTalk.HistoryChatRecord.Statement FixEmojiForOneStatement(EaseTalk.QnOcr.ChatRegionAnalyzeResult rar,
				int startIdx, int endIdx, EaseTalk.HistoryChatRecord.Statement s) {
			EaseTalk.HistoryChatRecord.Statement retStat = s;
			try {
				// Counts content rows, not columns; zero or less means the speaker row has no
				// content rows after it.
				int colCount = endIdx - startIdx;
				if(colCount > 0 && rar.HasEmoji(startIdx, endIdx)) {
					var strArr = s.OriText.xSplitByLine();
					var arrIdx = 0;
					//
					bool atLeastFixedOneEmoji = false;
					// Shared by every row of this statement so each row is matched to a line after
					// the line used by the previous emoji row.
					int nextArrIdxStart = 0;
					for(int irow = 0; irow < colCount; ++irow) {
						var row = rar.RowRegions[startIdx + irow];
						//
						if(!row.ContainEmoji())
							continue;
						if(FixEmojiOfOneRow(strArr, ref nextArrIdxStart, row, irow))
							atLeastFixedOneEmoji = true;
					}

					if(atLeastFixedOneEmoji) {
						// Every insertion has been made into strArr in place; FixStm builds the
						// returned statement from it.
						retStat = ClipboardChatRecordParser.FixStm(s, strArr);
					}
				}
			}
			catch(Exception ex) {
				Log.Exception(ex, "");
			}
			return retStat;
		}

		/// <summary>
		/// 根据 OCR 内容区域分析结果，修正指定字符串数组中某一个元素的内容
		/// </summary>
		/// <param name="strArr"></param>
		/// <param name="arrIdxStart"></param>
		/// <param name="r"></param>
		/// <param name="rowIdx"></param>
		/// <returns></returns>
		private static bool FixEmojiOfOneRow(string[] strArr, ref int arrIdxStart, EaseTalk.QnOcr.ChatRowRegion r, int rowIdx) {
			bool result = false;
			try {
				// A row cannot map to a line earlier than its own index within the statement.
				if(arrIdxStart < rowIdx)
					arrIdxStart = rowIdx;
				int arrIdx = FindBestMatchArrayElementIndex(strArr, arrIdxStart, r);
				// FindBestMatchArrayElementIndex returns strArr.Length when nothing matches, so
				// this fails in that case.
				if(arrIdx >= 0 && arrIdx >= arrIdxStart && arrIdx < strArr.Length) {
					arrIdxStart = arrIdx + 1;
					//
					int colCount = r.Colums.Length;
					int minIdxSrc = 0;
					int minColIdx = 0;
					for(int colIdx = 0; colIdx < colCount; ++colIdx) {
						var col = r.Colums[colIdx];
						if(col.RegionType == ColRegionTypeEnum.Emoji) {
							// Each emoji or image column adds to the count of spaces to pass: 1
							// when the column is at an edge of the row, 2 in the middle.
							minColIdx += (colIdx == 0 || colIdx == colCount - 1) ? 1 : 2; // 1 for a space
							// The count restarts after each insertion, and the search starts just
							// past the text that was inserted.
							int idx = strArr[arrIdx].xIndexOfChar(' ', minIdxSrc, minColIdx);
							if(idx >= minIdxSrc) {
								string text = "【" + col.OcrResult.Text + "】";
								string str = strArr[arrIdx];
								string loco = str.xInsert(idx, text);
								strArr[arrIdx] = loco;
								minIdxSrc = idx + text.Length;
								minColIdx = 0;
								result = true;
							}
							else {
								// Caught below, so the method returns false; any insertions
								// already made into strArr for this row stay.
								throw new Exception("ExWhenOcrClipboardChatRow：未找到插入情感符号的位置：");
							}
						}
						else if(col.RegionType == ColRegionTypeEnum.Image) {
							minColIdx += (colIdx == 0 || colIdx == colCount - 1) ? 1 : 2; // 1 for a space
						}
					} // for(int colIdx = 0; colIdx < colCount; ++colIdx)
				} // if(arrIdx >= 0 && arrIdx >= arrIdxStart && arrIdx < strArr.Length)
				else {
					// Moves the cursor to the end, so later rows of this statement match no line.
					arrIdxStart = strArr.Length;
				}
			}
			catch(Exception exx) {
				result = false;
				Log.Exception(exx, "");
			}
			return result;
		}

		/// <summary>
		/// 搜索内容行区域对应的文本行应在的索引
		/// </summary>
		/// <param name="strArr"></param>
		/// <param name="start"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		private static int FindBestMatchArrayElementIndex(string[] strArr, int start, EaseTalk.QnOcr.ChatRowRegion r) {
			int idx = start;
			while(idx < strArr.Length) {
				if(IsArrayElementRowMatched(strArr[idx], r))
					break;
				idx++;
			}
			return idx;
		}

		/// <summary>
		/// 判定指定的文本行是否是指定的对话行
		/// </summary>
		/// <param name="str"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		private static bool IsArrayElementRowMatched(string str, EaseTalk.QnOcr.ChatRowRegion r) {
			bool result = true;
			// Needs at least one space per image or emoji column, beyond one space.
			int min_space_out_td = (int)(r.CalcImageAndEmojiColCount());
			int space_out_count = (int)(str.xCountOfChar(' ') - 1);
			if(space_out_count < min_space_out_td) {
				result = false;
			}

			//检查是否为空行
			if(result) {
				if(str.Trim() == "")
					result = false;
			}

			//检查不是区域起始是空格字符，而账号头像是有含信息的情况
			if(result) {
				// Any line reaching here is non-blank, so a row without a text column never
				// matches.
				if(str.Trim().Length > 0 && !r.HaveTextCol())
					result = false;
			}

			//检查内容开始是否为空格，而行对应区域起始是头像(以存在的情况下)
			if(result) {
				// A row that starts with an emoji or image needs a line that starts with a space.
				if(r.Colums[0].RegionType == ColRegionTypeEnum.Emoji || r.Colums[0].RegionType == ColRegionTypeEnum.Image) {
					if(str[0] != ' ') {
						result = false;
					}
				}
			}

			//检验区域文本和OCR结果之间的像素在数量上的比例是否合乎要求
			if(result) {
				// The estimated text width must be between half and twice the pixel count from the
				// text columns; the check is skipped when that count is zero.
				int textPixels = CalcTextPixels(str, r.CalcTextColMeanArea(out var totalPixels));
				if(totalPixels != 0) {
					var tpRatio = (double)textPixels / totalPixels;
					if(tpRatio < 0.5 || tpRatio > 2.0) {
						result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// 计算指定字符串可能占的像素数
		/// </summary>
		/// <param name="str"></param>
		/// <param name="fontSizeInt"></param>
		/// <returns></returns>
		private static int CalcTextPixels(string str, int fontSizeInt) {
			int chCount = 0, nonChCount = 0;
			foreach(var ch in str.xSafeForEach()) {
				if(ch.xIsChinese()) {
					++chCount;
				}
				else {
					++nonChCount;
				}
			} // foreach(var ch in str)

			// Chinese characters count 1.16 units and every other character, spaces included,
			// 0.77. Example: "你好ab" with fontSizeInt 100 gives (2*1.16 + 2*0.77)*100 = 386.
			return (int)((chCount * 1.16 + nonChCount * 0.77) * fontSizeInt);
		}

		/// <summary>
		/// 取得表示卖家或买家说话的内容区域
		/// </summary>
		/// <param name="rar"></param>
		/// <returns></returns>
		private static List<EaseTalk.QnOcr.ChatRowRegion> GetSpeakerRows(EaseTalk.QnOcr.ChatRegionAnalyzeResult rar) {
			List<ChatRowRegion> result = null;
			// Uses the cached speaker-row features when present, otherwise judges rows by their
			// column layout.
			if(QnOcrFeature.HasCachedSpeakerRowInfo) {
				result = GetSpeakerRowsByCache(rar);
			}
			else {
				result = GetSpeakerRowJudgeByColInfo(rar);
			}
			return result;
		}

		private static List<EaseTalk.QnOcr.ChatRowRegion> GetSpeakerRowsByCache(EaseTalk.QnOcr.ChatRegionAnalyzeResult rar) {
			var result = new List<ChatRowRegion>();
			// Walks backward, so the result is in descending row order.
			for(int idx = rar.RowRegions.Count - 1; idx >= 0; --idx) {
				var r = rar.RowRegions[idx];
				if(QnOcrFeature.IsSpeakerRow(r)) {
					result.Add(r);
				}
			}
			return result;
		}

		private static List<ChatRowRegion> GetSpeakerRowJudgeByColInfo(ChatRegionAnalyzeResult rar) {
			int minIndent = rar.MinRowIndent;//采用具有依赖的方式设计，提升性能
			// MinRowIndent is -1 when RowRegions is empty, so this asserts there is at least one
			// row.
			Util.Assert(minIndent >= 0, "");

			// A speaker row sits near the leftmost indent and has exactly two text columns, wider
			// than 30 and 50 pixels, whose darkest non-background colors have a similarity below
			// 0.9.
			var result = rar.RowRegions.Where(
				r => r.LeftMargin - minIndent < QnOcrParams.MinContentRowIndentLessThanSpeakerRowValue // 发言人在左侧
				&& r.Colums.Length == 2 // 2 Cells: account & text
				&& r.Colums[0].RegionType == ColRegionTypeEnum.Text
				&& r.Colums[1].RegionType == ColRegionTypeEnum.Text
				&& r.Colums[0].TightRegion.Region.Width > 30 // 账号名应有至少30像素的宽度
				&& r.Colums[1].TightRegion.Region.Width > 50 // 文本应有至少50像素的宽度
				&& r.Colums[0].DarkMostColorExcepBackColor.xCalcSimilarity(r.Colums[1].DarkMostColorExcepBackColor) < 0.9
			).ToList();
			return result;
		}
	} // class ClipboardStatementFixer
} // namespace
