/*
 * Ranks stored question–answer entries against a query's word counts and returns the best answers.
 * Each query word's cite data lists the entries that contain it. An IDF-style weight times the
 * entry's TF for that word adds up to a coarse score, and only the top maxAnswerCount*20 entries
 * are rescored in detail. The outer class holds the entry dictionary, the cached log of its size
 * and the add methods, and rescores with summed TF plus normalized time, use-count and goods-id
 * bonuses. The nested V2 class reuses the outer word data and log count, but rescores with a
 * cosine-style similarity and fills SmartAnswerMatchInfo.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ErenLib.Extensions;
using EaseTalk.Common.Trivial;
using EaseTalkClientServerShare.Entity;
using ErenLib;
using System.Runtime.CompilerServices;

namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
	class SmartAnswerHelper
	{
		/// <summary>
		/// Per-word table; GetOrCreateWordCiteData attaches a SmartAnswerWordCiteData to each word
		/// entry in it and reads the word's entries from there.
		/// </summary>
		CiteTableV2 _citeTable;
		/// <summary>
		/// Reaches the outer helper's private word data and LogPrompDictCount through _v1Helper, so
		/// it shares the same entries and IDF base.
		/// </summary>
		public class SmartAnswerHelperV2
		{
			SmartAnswerHelper _v1Helper;
			[MethodImpl(MethodImplOptions.NoInlining)]
			public SmartAnswerHelperV2(SmartAnswerHelper v1Helper)
			{
				_v1Helper = v1Helper;
			}

			/// <summary>
			/// The query arrives already split as word to occurrence count; stopWordSet is not read
			/// here.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public List<SmartAnswerMatchInfo> GetSmartAnswers(
				Dictionary<string, int> wdict, HashSet<string> stopWordSet
				, Dictionary<long, double> contextNumiid, int maxAnswerCount)
			{
				Dictionary<QaForSmartAnswer, double> qasScoreDict = new Dictionary<QaForSmartAnswer, double>();
				foreach (var kkv in wdict)
				{
					var key = kkv.Key;
					var value = kkv.Value;
					var wordData = _v1Helper.GetOrCreateWordCiteData(key);
					// IDF-style weight: log of the number of stored entries minus the word's
					// LogItemCount.
					var qaPInWord = _v1Helper.LogPrompDictCount - wordData.LogItemCount;
					// Repeated and longer words weigh more; for example a word seen 3 times with
					// length 2 gets (0.9+0.3)*2 = 2.4 times its IDF.
					qaPInWord *= (0.9 + 0.1 * value) * (key.Length);
					foreach (var qa in wordData.Items)
					{
						var qaTfScore = qa.TfHelper.GetTfValue(key);
						if (qaTfScore > 0)
						{
							var score = qaTfScore * qaPInWord;
							if (qasScoreDict.ContainsKey(qa))
							{
								qasScoreDict[qa] += score;
							}
							else
							{
								qasScoreDict[qa] = score;
							}
						}
					}
				}

				// Keeps only the best coarse candidates for the costly rescoring, for example 100
				// entries when maxAnswerCount is 5.
				var tmplist = qasScoreDict.Select(kv => new ItemScore<QaForSmartAnswer>(kv.Key, kv.Value))
					.OrderByDescending(x => x.Score).Take(maxAnswerCount * 20).ToList();
				// Each candidate's coarse score is dropped here; only the rescored values reach
				// SortAndRemoveDuplicated.
				var sourceScoreList = CalcMatchScore(tmplist, wdict, contextNumiid);
				return SmartAnswerMatchInfo.SortAndRemoveDuplicated(sourceScoreList, maxAnswerCount);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			List<SmartAnswerMatchInfo> CalcMatchScore(
				List<ItemScore<QaForSmartAnswer>> tmplist, Dictionary<string, int> qwdict
				, Dictionary<long, double> contextNumiid = null)
			{
				var output = new List<SmartAnswerMatchInfo>();
				foreach (var kv in tmplist)
				{
					var info = CalcMatchScore(kv, qwdict, contextNumiid);
					output.Add(info);
				}
				// Sub-scores need the min and max over the whole candidate list, so they are
				// filled only after every candidate is built.
				CalsSubScore(output);
				return output;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			void CalsSubScore(List<SmartAnswerMatchInfo> slist)
			{
				if (slist.xIsNullOrEmpty()) return;
				//用答案的使用次数和时间计算总体评分
				//获得最大最小的时间和使用次数
				DateTime maxTime = DateTime.MinValue;
				DateTime minTime = DateTime.MaxValue;
				int maxUseCount = int.MinValue;
				int minUseCount = int.MaxValue;
				foreach (var x in slist)
				{
					var answer = x.Av2;
					if (answer != null)
					{
						if (answer.UseCount > maxUseCount) maxUseCount = answer.UseCount;
						if (answer.UseCount < minUseCount) minUseCount = answer.UseCount;

						if (answer.SpeakTime > maxTime) maxTime = answer.SpeakTime;
						if (answer.SpeakTime < minTime) minTime = answer.SpeakTime;
					}
				}
				//归一化系数
				var useCountDiff = maxUseCount - minUseCount;
				// Each factor maps its range onto 0..0.5; for use counts 2..10 the coefficient is
				// 0.5/8, so a count of 6 scores 0.25. A zero range gives 0 to every item instead
				// of dividing by zero.
				var useCountCoef = useCountDiff == 0 ? 0 : (0.5) / useCountDiff;
				var timeDiff = (maxTime - minTime).TotalSeconds;
				var timeCoef = timeDiff == 0 ? 0 : (0.5) / timeDiff;

				try
				{
					// The check runs inside try so that a failed assertion is only logged and
					// scoring still goes on.
					Util.Assert(useCountDiff >= 0
						&& timeDiff >= 0
						&& minUseCount > 0, "");
				}
				catch (Exception ex)
				{
					Log.Exception(ex);
				}

				//根据归一化系数调整得分
				foreach (var item in slist)
				{
					double useCountScore = 0.0;
					double timeSecondsScore = 0.0;
					var answer = item.Av2;
					if (answer != null)
					{
						useCountScore = (answer.UseCount - minUseCount) * useCountCoef;
						timeSecondsScore = (answer.SpeakTime - minTime).TotalSeconds * timeCoef;
					}
					// Oldest and least-used answers get 0 and the newest and most-used get up to
					// 1.0 in total; items without Av2 get 0.
					item.OtherMatchScore = useCountScore + timeSecondsScore;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			SmartAnswerMatchInfo CalcMatchScore(
				ItemScore<QaForSmartAnswer> sa, Dictionary<string, int> qwdict
				, Dictionary<long, double> contextNumiid = null)
			{
				SmartAnswerMatchInfo info = null;
				var qa = sa.Item;
				var answers = qa.GetUnsortedAnswers();
				AnswerV2 bestA = null;
				double bestAQaMatchScoreForSort = double.MinValue;
				double bestAQaMatchScore = 0.0;
				double bestAGoodsMatchScore = 0.0;
				for (int i = 0; i < answers.Length; i++)
				{
					var answer = answers[i];
					// The similarity is computed per answer index, because TF values differ
					// between answers of the same entry.
					var qaMatchScore = CalcMatchScoreV2(qa, i, qwdict);
					var goodsMatchScore = GetGoodsMatchScore(answer.ContextGoodsNumIid, contextNumiid);
					// Goods relevance multiplies the similarity; for example a similarity of 0.8
					// with goods likelihood 0.5 ranks at 1.2, above 0.9 with no goods match.
					var magicScore = qaMatchScore * (goodsMatchScore + 1);
					if (magicScore > bestAQaMatchScoreForSort)
					{
						bestAQaMatchScoreForSort = magicScore;
						bestA = answer;
						bestAQaMatchScore = qaMatchScore;
						bestAGoodsMatchScore = goodsMatchScore;
					}
				}
				// The stored question score is capped below 1, which keeps it within the same
				// range as CalcMatchScoreV2's cap.
				if (bestAQaMatchScore > 0.99) bestAQaMatchScore = 0.99;
				info = new SmartAnswerMatchInfo()
				{
					AnswerWithImg = new AnswerWithImage()
					{
						Answer = bestA.Answer.xToString("", true),
					},
					GoodsMatchScore = bestAGoodsMatchScore,
					Av2 = bestA,
					Qa = sa.Item,
					OtherMatchScore = 0,
					QuestionMatchScore = bestAQaMatchScore,
					IsRuleFullMatched = false,
				};

				return info;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private double GetGoodsMatchScore(long[] nums, Dictionary<long, double>al)
			{
				double maxLikility = 0;
				// Returns 0 when either side is empty or no id matches; since the maximum starts
				// at 0, negative likelihoods never count.
				if (!nums.xIsNullOrEmpty()
					&& !al.xIsNullOrEmpty())
				{
					foreach (var item in nums.xSafeForEach())
					{
						var likility = al.xTryGetValue(item, 0);
						if (likility > maxLikility)
						{
							maxLikility = likility;
						}
					}
				}
				return maxLikility;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			double CalcMatchScoreV2(
				QaForSmartAnswer sa
				, int i
				, Dictionary<string, int> qwdict)
			{
				double score = 0.0;

				// 使用余弦相似度计算得分 
				//sum(a[i]*b[i]) / [srt(sum(a[i]^2)) * srt(sum(b[i]^2))]
				try
				{
					// b holds a weight for every question word and every query word, so every
					// lookup in DotProduct below finds its key.
					Dictionary<string, double> b = CalcQuestTfIdfScoreV2(sa, i, qwdict);
					var commonKeys = sa.TfHelper.QuestionWords.Intersect(qwdict.Keys);
					var ab = DotProduct(commonKeys, b);
					var aa = Math.Sqrt(DotProduct(sa.TfHelper.QuestionWords, b));
					var bb = Math.Sqrt(DotProduct(qwdict.Keys, b));
					// The numerator sums squared weights of the shared words, and each norm sums
					// them over one side's words; the small constant keeps the division defined
					// when both norms are 0.
					score = ab / (aa * bb + 0.000001);
					Util.Assert(score < 1.001);
					// Any rounding up to 1 or above is pulled back to 0.99. An exception in the
					// block is logged and leaves the score at 0.
					if (score >= 1)
					{
						score = 0.99;
					}
				}
				catch (Exception ex)
				{
					Log.Exception(ex);
				}
				return score;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private double DotProduct(IEnumerable<string> keys, Dictionary<string, double> b)
			{
				double mul = 0.0;
				foreach (var key in keys)
				{
					// Squares the weight b holds for each key; keys not present in b throw.
					double bv = b[key];
					mul += bv * bv;
				}

				return mul;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			Dictionary<string, double> CalcQuestTfIdfScoreV2(
				QaForSmartAnswer sa, int i, Dictionary<string, int> qwdict)
			{
				Dictionary<string, double> b = new Dictionary<string, double>();
				foreach (var word in sa.TfHelper.QuestionWords)
				{
					var wordData = _v1Helper.GetOrCreateWordCiteData(word);
					//计算词IDF
					double idf = (_v1Helper.LogPrompDictCount - wordData.LogItemCount) * word.Length;
					//计算词TF
					double tfq = sa.TfHelper.GetTfValue(word, i);
					if (qwdict.ContainsKey(word))
					{
						var wordCount = qwdict[word];
						// A question word that also appears in the query gets its TF boosted by
						// its query count, for example 0.9+2*0.1 = 1.1 for two occurrences.
						tfq *= 0.9 + (wordCount) * 0.1;
					}
					b[word] = idf * tfq;
				}

				//仅存在于问题中的词
				var commonKeys = qwdict.Keys.Except(sa.TfHelper.QuestionWords);
				// Words found only in the query take as TF their share of all query occurrences;
				// with counts 1, 1 and 2 the last word gets 2/4 = 0.5.
				var sumWordCount = 1.0 / qwdict.Values.Sum();
				foreach (var word in commonKeys)
				{
					var wordData = _v1Helper.GetOrCreateWordCiteData(word);
					//计算词IDF
					double idf = (_v1Helper.LogPrompDictCount - wordData.LogItemCount) * word.Length;
					//计算词TF
					double tfq = qwdict[word] * sumWordCount;
					b[word] = idf * tfq;
				}
				return b;
			}
		}

		/// <summary>
		/// Entries keyed by the pseudo-hash of their question array; its Count is the N behind
		/// LogPrompDictCount.
		/// </summary>
		ConcurrentDictionary<string, QaForSmartAnswer> _dict;
		/// <summary>
		/// Cache to be read only through LogPrompDictCount, which refreshes it when the entry count
		/// changes.
		/// </summary>
		double _logPrompDictCountDontUse;
		int _countForLogDictCount;
		int _localQaCount;
		private SmartAnswerHelperV2 _v2Helper;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SmartAnswerHelper(CiteTableV2 p0)
		{
			_dict = new ConcurrentDictionary<string, QaForSmartAnswer>();
			// -1 never equals a dictionary count, so the first read of LogPrompDictCount always
			// computes the log.
			_countForLogDictCount = -1;
			_localQaCount = 0;
			_citeTable = p0;
			_v2Helper = new SmartAnswerHelperV2(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<SmartAnswerMatchInfo> GetSmartAnswers(
			Dictionary<string, int> wdict, HashSet<string> stopWordSet
			, Dictionary<long, double> contextNumiid, int maxAnswerCount)
		{
			return _v2Helper.GetSmartAnswers(wdict, stopWordSet, contextNumiid, maxAnswerCount);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetSmartAnswers(
			string q
			, Dictionary<long, double> contextNumiid = null
			, int maxAnswerCount = 5
			, int maxTry = 2
			)
		{
			List<string> dic = null;
			// At least one attempt is always made.
			if (maxTry < 1) maxTry = 1;
			for (var i = 0; i < maxTry; i++)
			{
				try
				{
					dic = DO_GetSmartAnswers(q, contextNumiid, maxAnswerCount);
					break;
				}
				catch (Exception ex)
				{
					Log.Exception(ex);
				}
			}
			// Stays null when every attempt threw; each exception is logged and the next attempt
			// starts over.
			return dic;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private List<string> DO_GetSmartAnswers(
			string q
			, Dictionary<long, double> contextNumiid = null
			, int maxAnswerCount = 5)
		{
			// Each word maps to a list whose Count is used as the word's occurrence weight below.
			var wdict = EaseTalk.AI.WordSplitterNs.WordSpliter.Split(q, true, true);

			Dictionary<QaForSmartAnswer, double> qasScoreDict = new Dictionary<QaForSmartAnswer, double>();
			foreach (var kkv in wdict)
			{
				var key = kkv.Key;
				var wordData = GetOrCreateWordCiteData(key);
				var qaPInWord = LogPrompDictCount - wordData.LogItemCount;
				// Same coarse weighting as the V2 pass, but the occurrence count comes from the
				// list length.
				qaPInWord *= (0.9 + 0.1 * kkv.Value.Count) * (key.Length);
				foreach (var qa in wordData.Items)
				{
					var qaTfScore = qa.TfHelper.GetTfValue(key);
					if (qaTfScore > 0)
					{
						var score = qaTfScore * qaPInWord;
						if (qasScoreDict.ContainsKey(qa))
						{
							qasScoreDict[qa] += score;
						}
						else
						{
							qasScoreDict[qa] = score;
						}
					}
				}
			}

			var tmplist = qasScoreDict.Select(kv => new ItemScore<QaForSmartAnswer>(kv.Key, kv.Value))
				.OrderByDescending(x => x.Score).Take(maxAnswerCount * 20).ToList();
			var sourceScoreList = GetBestAnswer(tmplist, wdict, contextNumiid);
			// Weights are 0.1 time, 0.2 goods ids, 0.1 use count and 0.6 word match, so the
			// adjusted score is at most 1.0.
			sourceScoreList = AdjustScoreByTimeUseCountNumiid(sourceScoreList, contextNumiid, 0.1, 0.2, 0.1, 0.6);
			var slist = sourceScoreList.OrderByDescending(x => x.Score).Select(y => y.Item);

			var outlist = new List<string>();
			HashSet<string> hasOut = new HashSet<string>();
			foreach (var answer in slist)
			{
				// Answers are deduplicated by their text without spaces and punctuation, but the
				// unstripped text is returned.
				var qaString = answer.Answer.xToString("", true).xRemoveSpaceAndPunctuationChars();
				if (!hasOut.Contains(qaString))
				{
					hasOut.Add(qaString);
					outlist.Add(answer.Answer.xToString("", true));
					if (outlist.Count >= maxAnswerCount)
					{
						break;
					}
				}
			}
			return outlist;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		List<ItemScore<AnswerV2>> GetBestAnswer(
			List<ItemScore<QaForSmartAnswer>> tmplist, Dictionary<string, List<int>> wdict
			, Dictionary<long, double> contextNumiid = null)
		{
			var output = new List<ItemScore<AnswerV2>>();
			foreach (var kv in tmplist)
			{
				var info = GetBestAnswer(kv, wdict, contextNumiid);
				output.Add(info);
			}
			return output;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ItemScore<AnswerV2> GetBestAnswer(
			ItemScore<QaForSmartAnswer> input, Dictionary<string, List<int>> wdict
			, Dictionary<long, double> contextNumiid = null)
		{
			ItemScore<AnswerV2> info = null;
			var qa = input.Item;
			var answers = qa.GetUnsortedAnswers();
			// A single-answer QA keeps its raw match score unadjusted. An empty array throws at
			// answers[0], which the retry loop in GetSmartAnswers logs.
			if (answers.Length < 2)
			{
				Util.Assert(answers.Length == 1);
				info = CalcMatchScore(qa, answers[0], 0, wdict);
				return info;
			}
			// With two or more answers, each is scored and adjusted against its siblings, and the
			// best one stands for the whole entry.
			List<ItemScore<AnswerV2>> tmplist = new List<ItemScore<AnswerV2>>();
			Dictionary<AnswerV2, double> answerMatchScoreDict = new Dictionary<AnswerV2, double>();
			for (int i = 0; i < answers.Length; i++)
			{
				var answer = answers[i];
				var score = CalcMatchScore(qa, answer, i, wdict);
				tmplist.Add(score);
				// The raw score is kept before the adjustment because
				// AdjustScoreByTimeUseCountNumiid overwrites Score on these same objects.
				answerMatchScoreDict[answer] = score.Score;
			}

			tmplist = AdjustScoreByTimeUseCountNumiid(tmplist, contextNumiid, 0.1, 0.2, 0.1, 0.6);
			var best = tmplist.OrderByDescending(x => x.Score).FirstOrDefault();
			var resAnswer = new AnswerV2();
			resAnswer.Answer = best.Item.Answer;
			// The merged answer carries the best text but pools every answer's goods ids, the
			// latest SpeakTime and the summed UseCount, so the outer adjustment judges the entry
			// as a whole.
			resAnswer.ContextGoodsNumIid = answers.SelectMany(x => x.ContextGoodsNumIid).ToArray();
			resAnswer.Speaker = null;
			resAnswer.SpeakTime = answers.Max(x => x.SpeakTime);
			resAnswer.UseCount = answers.Sum(x => x.UseCount);
			// The returned score is the best answer's raw match score; the outer call adjusts it
			// once more among the other entries.
			info = new ItemScore<AnswerV2>(
				resAnswer, answerMatchScoreDict[best.Item]);

			return info;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private List<ItemScore<AnswerV2>> AdjustScoreByTimeUseCountNumiid(
			List<ItemScore<AnswerV2>> slist
			, Dictionary<long, double> contextNumiid
			, double timeCoef
			, double nummidCoef
			, double useCountCoef
			, double wordMatchCoef
			)
		{
			// Rewrites Score in place and returns the same list; an empty or null list comes back
			// unchanged.
			if (slist.xIsNullOrEmpty()) return slist;
			double maxScore = double.MinValue;
			double minScore = double.MaxValue;
			DateTime maxTime = DateTime.MinValue;
			DateTime minTime = DateTime.MaxValue;
			int maxUseCount = int.MinValue;
			int minUseCount = int.MaxValue;
			foreach (var x in slist)
			{
				if (x.Score > maxScore) maxScore = x.Score;
				if (x.Score < minScore) minScore = x.Score;
				var answer = x.Item;
				if (answer != null)
				{
					if (answer.UseCount > maxUseCount) maxUseCount = answer.UseCount;
					if (answer.UseCount < minUseCount) minUseCount = answer.UseCount;

					if (answer.SpeakTime > maxTime) maxTime = answer.SpeakTime;
					if (answer.SpeakTime < minTime) minTime = answer.SpeakTime;
				}
			}
			//归一化系数
			var scoreDiff = maxScore - minScore;
			// Each part maps its range onto 0..its weight, and a zero range gives 0; for example
			// scores 2..6 with weight 0.6 make a score of 4 worth 0.3.
			var scoreCoef = scoreDiff == 0 ? 0 : wordMatchCoef / scoreDiff;
			var useCountDiff = maxUseCount - minUseCount;
			var useCountScoreCoef = useCountDiff == 0 ? 0 : useCountCoef / useCountDiff;
			var timeDiff = (maxTime - minTime).TotalSeconds;
			var timeScoreCoef = timeDiff == 0 ? 0 : timeCoef / timeDiff;

			try
			{
				Util.Assert(scoreDiff >= 0
					&& useCountDiff >= 0
					&& timeDiff >= 0
					&& minUseCount > 0, "");
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}
			//根据归一化系数调整得分
			foreach (var item in slist)
			{
				// The lowest match score in the list becomes 0, so the values only rank items
				// against each other within this one call.
				double scoreScore = (item.Score - minScore) * scoreCoef;
				double useCountScore = 0.0;
				double timeSecondsScore = 0.0;
				double numiidScore = 0.0;
				var answer = item.Item;
				if (answer != null)
				{
					useCountScore = (answer.UseCount - minUseCount) * useCountScoreCoef;
					timeSecondsScore = (answer.SpeakTime - minTime).TotalSeconds * timeScoreCoef;
					if (contextNumiid != null && contextNumiid.Count > 0 && !answer.ContextGoodsNumIid.xIsNullOrEmpty())
					{
						// The goods bonus applies only when both the context and the answer carry
						// goods ids.
						numiidScore = ScoreGoodsNumiid(answer.ContextGoodsNumIid, contextNumiid, nummidCoef);
					}
				}
				// The earlier match score is replaced, not added to.
				item.Score = scoreScore + useCountScore + timeSecondsScore + numiidScore;
			}
			return slist;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private double ScoreGoodsNumiid(long[] nums, Dictionary<long, double> al, double coef)
		{
			double maxLikility = 0;

			foreach (var item in nums)
			{
				if (al.ContainsKey(item))
				{
					var likility = al[item];
					if (likility > maxLikility)
					{
						maxLikility = likility;
					}
				}
			}
			// Scaled and capped at coef; with coef 0.2 a likelihood of 0.5 gives 0.1, while 3
			// would give 0.6 and is cut to 0.2.
			maxLikility *= coef;
			if (maxLikility > coef)
				maxLikility = coef;
			return maxLikility;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		ItemScore<AnswerV2> CalcMatchScore(
			QaForSmartAnswer sa, AnswerV2 a
			, int i, Dictionary<string, List<int>> qwdict)
		{
			double score = 0.0;
			foreach (var wordIndex in qwdict)
			{
				var key = wordIndex.Key;
				var wordMatchCount = wordIndex.Value.Count;
				// Sums the entry's TF for answer i over all query words, each weighted by how
				// often it occurs in the query.
				score += sa.TfHelper.GetTfValue(key, i) * wordMatchCount;
			}
			return new ItemScore<AnswerV2>(a, score);
		}

		double LogPrompDictCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Recomputed only when the entry count differs from the cached one; an empty
				// dictionary gives log(1) = 0.
				if (_countForLogDictCount != _dict.Count)
				{
					_countForLogDictCount = _dict.Count;
					_logPrompDictCountDontUse =
						Math.Log(_countForLogDictCount <= 0 ? 1 : _countForLogDictCount);
				}
				return _logPrompDictCountDontUse;
			}
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		internal int GetLocaQaCount()
		{
			return _localQaCount;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal List<QasV2> GetSynableQass()
		{
			// One entry can hold both a local and a synable QA; each list picks up only its own
			// kind.
			return _dict.Values.Where(x => x.SynableQa != null).Select(y => y.SynableQa).ToList();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal List<QasV2> GetLocalQass()
		{
			return _dict.Values.Where(x => x.LocalQa != null).Select(y => y.LocalQa).ToList();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void AddLocalQa(QasV2 qa)
		{
			bool cont = true;
			// Questions with the same pseudo-hash share one entry.
			var sa = GetOrCreateQa(qa.Questions);
			if (sa.LocalQa == null)
			{
				sa.LocalQa = qa;
			}
			else
			{
				// A later local QA for the same questions has only its first answer merged into
				// the existing one; Answers must not be empty.
				cont = sa.LocalQa.MergeAnswers(qa.Answers[0], true);
			}
			if (cont)
			{
				// The word data and the count are updated only when the QA was stored or the merge
				// reported a change.
				CreateWordDataModifyTfForQa(sa);
				_localQaCount++;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool AddSynableQa(QasV2 qa)
		{
			bool output = false;
			var sa = GetOrCreateQa(qa.Questions);
			// A synable QA is attached only if it can be merged into the entry's local QA.
			if (qa.CanBeMergedTo(sa.LocalQa))
			{
				if (sa.SynableQa != null)
					Log.Error("qa已存在");
				// An existing synable QA is logged as an error and then replaced anyway.
				sa.SynableQa = qa;
				CreateWordDataModifyTfForQa(sa);
				output = true;
			}
			return output;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CreateWordDataModifyTfForQa(QaForSmartAnswer sqa)
		{
			var wset = sqa.GetQuestSplitWordsSet();
			foreach (var w in wset)
			{
				var wordCiteData = GetOrCreateWordCiteData(w);
				wordCiteData.HandleNewQas(sqa);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private SmartAnswerWordCiteData GetOrCreateWordCiteData(string w)
		{
			// The helper's word data is created lazily on the shared cite-table entry, so later
			// calls return the same instance.
			var wordCiteData = _citeTable.GetOrCreateWordCiteData(w);
			if (wordCiteData.Qas == null)
			{
				wordCiteData.Qas = new SmartAnswerWordCiteData();
			}
			return wordCiteData.Qas;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private QaForSmartAnswer GetOrCreateQa(string[] q)
		{
			string key = QasV2.GetPsedoHashString(q);
			// GetOrAdd returns the stored entry, so concurrent callers with the same key end up
			// with one shared QaForSmartAnswer.
			var sa = _dict.GetOrAdd(key, x => new QaForSmartAnswer());
			return sa;
		}
	}
}
