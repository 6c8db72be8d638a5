/*
 * Repairs the times of OCR'd chat statements in place so they run in non-decreasing order. Fix
 * passes the list to FixTimeOrder. FixTimeOrder first replaces times flagged by
 * IsTimeLargerThanBatOver5Second. It then repeatedly scores every statement by how many others it
 * is out of order with and moves the worst one next to a neighbour. If errors remain, a forward
 * sweep follows, and any change is logged. Exceptions are logged rather than thrown, so a failure
 * can leave the list partly changed.
 */
using ErenLib;
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EaseTalk.QnOcr
{
	static class StatementTimeFixer
	{
		public static void Fix(List<HistoryChatRecord.Statement> slist, List<HistoryChatRecord.Statement> preStms)
		{
			try
			{
				if (slist.xIsNullOrEmpty()) return;
				DateTime? deltaDate = null;

				if (slist.xIsNullOrEmpty()) return;
				FixTimeOrder(slist, deltaDate);
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
		}

		/// <summary>
		/// Finds the lowest index i where slist up to i lines up, message by message, with the tail
		/// of preStms; the downward loop keeps overwriting fitIdx, so the lowest match wins. E.g.
		/// slist messages A,B,C,D and preStms X,A,B: only i=1 matches, so slist[1] and slist[0]
		/// take the times of B and A from preStms, and the items from index 2 on are returned.
		/// </summary>
		static List<HistoryChatRecord.Statement> GetDeltaDate(List<HistoryChatRecord.Statement> slist, List<HistoryChatRecord.Statement> preStms)
		{
			//用slist的结尾去匹配preStms,用不匹配部分刷新时间

			int fitIdx = -1;
			for (int i = slist.Count - 1; i >= 0; i--) //找到最大的匹配数据
			{
				if (IsMatch(i, slist, preStms))
				{
					fitIdx = i;
				}
			}
			if (fitIdx >= 0) //找到对应索引
			{
				for (int i = fitIdx, j = preStms.Count - 1; i >= 0 && j >= 0; i--, j--)
				{
					slist[i].Time = preStms[j].Time;
				}
				//fitIdx之前的数据已经确定，fitIdx之后的数据需要校验
				slist = slist.xCopy(fitIdx + 1);
			}
			return slist;
		}

		/// <summary>
		/// Walks both lists backwards from idx and from the end of preStms until either runs out.
		/// It is true only if at least one pair was compared and every pair's Message was equal, so
		/// an empty preStms gives false.
		/// </summary>
		static bool IsMatch(int idx, List<HistoryChatRecord.Statement> slist, List<HistoryChatRecord.Statement> preStms)
		{
			bool? isMatch = null;
			bool inited = false;
			for (int i = idx, j = preStms.Count - 1; i >= 0 && j >= 0; i--, j--)
			{
				inited = true;
				var stm1 = slist[i];
				var stm2 = preStms[j];
				if (stm1.Message != stm2.Message)
				{ 
					isMatch = false;
					break;
				}
				isMatch = true;
			}
			return isMatch == true;
		}

		static void FixTimeOrder(List<HistoryChatRecord.Statement> slist, DateTime? deltaDate)
		{
			if (slist.xIsNullOrEmpty()) return;
			// Snapshot of the incoming times, used only to log what changed.
			var oriTimes = slist.Select(x => x.Time).ToArray();
			//先检测是否存在破坏顺序的情况，如果存在，则生成符合要求的 时间
			if (deltaDate != null)
			{
				// Times before deltaDate are raised: the first to deltaDate, each later one to one
				// second after its predecessor.
				if (slist[0].Time < deltaDate)
					slist[0].Time = deltaDate.Value;
				for (int i = 1; i < slist.Count; i++)
				{
					if (slist[i].Time < deltaDate.Value)
					{
						slist[i].Time = slist[i - 1].Time.AddSeconds(1);
					}
				}
			}
			FixByRemark(slist);

			var selist = slist.Select(x => new StmAndErrCount { Stm = x }).ToList();
			// At most Count rounds; each recomputes every score and fixes the first statement with
			// the highest one. E.g. times 10,5,11 score 1,1,0; index 0 becomes 5−1=4, and 4,5,11
			// then scores zero and stops.
			for (int i = 0; i < slist.Count; i++)
			{
				CalErrCount(selist, deltaDate);

				int maxerr = selist.Max(x => x.ErrCount);
				if (maxerr <= 0) break;
				var idx = selist.FindIndex(x => x.ErrCount == maxerr);
				Fix(idx, selist);
			}
			// Uses the scores from the last round; if any is still positive, a forward sweep
			// pushes each time to at least one second after its predecessor.
			if (selist.Max(x => x.ErrCount) > 0)
			{
				for (int i = 1; i < slist.Count; i++)
				{
					var stm = slist[i];
					var preStm = slist[i - 1];
					if (stm.Time < preStm.Time)
					{
						stm.Time = preStm.Time.AddSeconds(1);
					}
				}
			}
			PrintFixIfChanged(slist, oriTimes);
		}

		static void PrintFixIfChanged(List<HistoryChatRecord.Statement> slist, DateTime[] oriTimes)
		{
			Util.Assert(slist.Count > 0 && slist.Count == oriTimes.Length);
			if (TimeChanged(slist, oriTimes)) //修改了才输出
			{
				// Full statements are logged only when some speaker starts with "Doctor";
				// otherwise just the per-index change lines are.
				bool showStm = slist.Exists(x => x.Speaker.StartsWith("Doctor")); //看不出来有什么问题，为了排惑，所以打印出来

				var sb = new System.Text.StringBuilder();
				sb.AppendLine("***FixTime***");
				for (int i = 0; i < slist.Count; i++)
				{
					if (slist[i].Time == oriTimes[i])
					{
						sb.AppendLine($"idx: {i}(not modified)");
					}
					else
					{
						sb.AppendLine($"idx: {i}(modified: {oriTimes[i].xToString()} --> {slist[i].Time.xToString()})");
					}
					if (showStm) sb.AppendLine(slist[i].ToString());
				}
				sb.AppendLine("***FixTime-END***");
				Log.Info(sb.ToString());
			}
		}

		static bool TimeChanged(List<HistoryChatRecord.Statement> slist, DateTime[] oriTimes)
		{
			bool fixTime = false;
			for (int i = 0; i < slist.Count; i++)
			{
				if (slist[i].Time != oriTimes[i]) //修改了，那么就表明之前显示的时间有错误，记录下来
				{
					fixTime = true;
					break;
				}
			}

			return fixTime;
		}

		/// <summary>
		/// Walks backwards so each flagged time is placed one second before its already-settled
		/// successor; a flagged last item takes BatTime.Now.
		/// </summary>
		static void FixByRemark(List<HistoryChatRecord.Statement> slist)
		{
			int idx = slist.Count - 1;
			if (slist[idx].Time.IsTimeLargerThanBatOver5Second()) slist[idx].Time = BatTime.Now;  //非常极端的情况，如果计算机崩溃,但是出现，任然需要修复 
			for (int i = idx - 1; i >= 0; i--)
			{
				if (slist[i].Time.IsTimeLargerThanBatOver5Second())
				{
					slist[i].Time = slist[i + 1].Time.AddSeconds(-1);
				}
			}
		}

		static void CalErrCount(List<StmAndErrCount> selist, DateTime? deltaDate)
		{
			for (int i = 0; i < selist.Count; i++)
			{
				CalErrCount(i, selist, deltaDate);
			}
		}

		/// <summary>
		/// Scores one statement: earlier items with a strictly later time plus later items with a
		/// strictly earlier time. It adds heavy weights for being before deltaDate or being
		/// flagged, so those are always picked first. Equal times add nothing.
		/// </summary>
		static void CalErrCount(int idx, List<StmAndErrCount> selist, DateTime? deltaDate)
		{
			int errCount = 0;
			var curTime = selist[idx].Stm.Time;
			for (int i = 0; i < idx; i++)
			{
				var tm = selist[i].Stm.Time;
				if (curTime < tm)  //重要，需要<,否则会形成死循环，且无限增加            
				{
					errCount += 1;
				}

			}
			for (int i = idx + 1; i < selist.Count; i++)
			{
				var tm = selist[i].Stm.Time;
				if (curTime > tm)
				{
					errCount += 1;
				}
			}
			if (deltaDate != null && curTime < deltaDate) //刷新日期早于deltaDate错误增加多一些
				errCount += 10000;
			if (curTime.IsTimeLargerThanBatOver5Second()) //用BatOver5Second这对于无有效时间的情况更安全
				errCount += 1000;  //把Bat截图时间作为错误去修正
			selist[idx].ErrCount = errCount;
		}

		/// <summary>
		/// A lone item takes BatTime.Now, the first item goes one second before its successor, and
		/// the last goes one second after its predecessor. A middle item is placed against the
		/// neighbour with the lower score, and a tie places it one second after the predecessor.
		/// </summary>
		static void Fix(int idx, List<StmAndErrCount> selist)
		{
			var stm = selist[idx].Stm;
			var preStm = idx > 0 ? selist[idx - 1].Stm : null;
			var aftStm = idx < selist.Count - 1 ? selist[idx + 1].Stm : null;
			if (preStm == null && aftStm == null)
			{
				stm.Time = BatTime.Now;
			}
			else
			{
				if (preStm == null && aftStm != null)
				{
					stm.Time = aftStm.Time.AddSeconds(-1);
				}
				else
				{
					if (preStm != null && aftStm == null)
					{
						stm.Time = preStm.Time.AddSeconds(1);
					}
					else
					{
						if (selist[idx - 1].ErrCount > selist[idx + 1].ErrCount) //up is more error
						{
							stm.Time = aftStm.Time.AddSeconds(-1);
						}
						else //this > down
						{
							stm.Time = preStm.Time.AddSeconds(1);
						}
					} //if pre
				} //if aft
			} //all null
		}

		/// <summary>
		/// Pairs a statement with its current out-of-order score; the statement is shared with
		/// slist, so fixes made through it change slist directly.
		/// </summary>
		private class StmAndErrCount
		{
			public HistoryChatRecord.Statement Stm;
			public int ErrCount;
		}
	}
}
