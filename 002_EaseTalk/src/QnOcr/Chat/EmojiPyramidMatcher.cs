/*
 * Picks the emoji whose color pyramid best matches a sampled 64x64 pyramid by narrowing the
 * candidate list from coarse levels to fine ones. At each level, candidates are ranked by average
 * per-cell color similarity. The 1x1 level keeps the better half, the 2x2 and 4x4 levels each keep
 * the best third, and the 16x16 level chooses the winner. Each cut keeps at least one candidate,
 * and a list of fewer than two passes through a level unchanged.
 */
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace EaseTalk.QnOcr.Chat
{
	internal static class EmojiPyramidMatcher
	{
		/// <summary>
		/// Pairs a candidate with its score at one pyramid level so the list can be sorted in
		/// descending order and trimmed.
		/// </summary>
		private class MatchSimilarity
		{
			public EmojiItem Emoji;

			public double Similarity;
		}

		/// <summary>
		/// Runs the levels from cheapest to most detailed. topmost gets the winner's 16x16 score,
		/// and none gets the runner-up's score, or -1 when only one candidate remains. The input
		/// list must hold at least one emoji, because the final step reads list[0].
		/// </summary>
		public static EmojiItem xMatch(List<EmojiItem> emojis, Emoji64x64Pyramid s, out double topmost, out double none)
		{
			List<EmojiItem> list = xMatchP1x1(emojis, s.P1x1);
			list = xMatchP2x2(s.P2x2, list);
			list = xMatchP4x4(s.P4x4, list);
			return xMatchP16x16(s.P16x16, list, out topmost, out none);
		}

		private static EmojiItem xMatchP4x4(List<List<Color>> m, List<EmojiItem> emojis, out double topmost, out double none)
		{
			List<MatchSimilarity> list = xMatchP4x4_(m, emojis);
			list.Sort((MatchSimilarity l, MatchSimilarity r) => r.Similarity.CompareTo(l.Similarity));
			topmost = list[0].Similarity;
			none = list[1].Similarity;
			return list[0].Emoji;
		}

		private static EmojiItem xMatchP16x16(List<List<Color>> m, List<EmojiItem> emojis, out double a, out double d)
		{
			List<MatchSimilarity> list = xMatchP16x16_(m, emojis);
			list.Sort((MatchSimilarity l, MatchSimilarity r) => r.Similarity.CompareTo(l.Similarity));
			MatchSimilarity matchSimilarity = list[0];
			a = matchSimilarity.Similarity;
			d = ((list.Count > 1) ? list[1].Similarity : (-1.0));
			return matchSimilarity.Emoji;
		}

		private static List<MatchSimilarity> xMatchP16x16_(List<List<Color>> m, List<EmojiItem> emojis)
		{
			List<MatchSimilarity> list = new List<MatchSimilarity>();
			foreach (EmojiItem emoji in emojis)
			{
				// Trims round((64 - Width) / 8) cells from each side. For Width 40 that is 24 / 8
				// = 3, so only columns 3 to 12 of the 16 are compared. With 64 / 16 = 4 pixels per
				// cell, this is the (64 - Width) / 2 pixel margin on each side counted in cells.
				int leftRightSkip = (int)Math.Round((64 - emoji.Width) / 8.0);
				int topBottomSkip = (int)Math.Round((64 - emoji.Height) / 8.0);
				double num = CalcColorSimilarity(emoji.Pyramid.P16x16, m, leftRightSkip, topBottomSkip);
				list.Add(new MatchSimilarity
				{
					Emoji = emoji,
					Similarity = num
				});
			}
			return list;
		}

		private static List<EmojiItem> xMatchP4x4(List<List<Color>> m, List<EmojiItem> emojis)
		{
			if (emojis.Count < 2)
			{
				return emojis;
			}
			List<MatchSimilarity> list = xMatchP4x4_(m, emojis);
			list.Sort((MatchSimilarity l, MatchSimilarity r) => r.Similarity.CompareTo(l.Similarity));
			// Keeps the best third, rounded down. With 2 candidates, 2 / 3 = 0, so the floor below
			// restores one.
			int num = list.Count / 3;
			if (num < 1)
			{
				num = 1;
			}
			return list.Take(num).Select((MatchSimilarity x) => x.Emoji).ToList();
		}

		private static List<MatchSimilarity> xMatchP4x4_(List<List<Color>> m, List<EmojiItem> emojis)
		{
			List<MatchSimilarity> list = new List<MatchSimilarity>();
			foreach (EmojiItem emoji in emojis)
			{
				double num = CalcColorSimilarity(emoji.Pyramid.P4x4, m);
				list.Add(new MatchSimilarity
				{
					Emoji = emoji,
					Similarity = num
				});
			}
			return list;
		}

		private static List<EmojiItem> xMatchP2x2(List<List<Color>> m, List<EmojiItem> emojis)
		{
			if (emojis.Count < 2)
			{
				return emojis;
			}
			List<MatchSimilarity> list = xMatchP2x2_(m, emojis);
			list.Sort((MatchSimilarity l, MatchSimilarity r) => r.Similarity.CompareTo(l.Similarity));
			int num = list.Count / 3;
			if (num < 1)
			{
				num = 1;
			}
			return list.Take(num).Select((MatchSimilarity x) => x.Emoji).ToList();
		}

		private static List<MatchSimilarity> xMatchP2x2_(List<List<Color>> m, List<EmojiItem> emojis)
		{
			List<MatchSimilarity> list = new List<MatchSimilarity>();
			foreach (EmojiItem emoji in emojis)
			{
				double num = CalcColorSimilarity(emoji.Pyramid.P2x2, m);
				list.Add(new MatchSimilarity
				{
					Emoji = emoji,
					Similarity = num
				});
			}
			return list;
		}

		/// <summary>
		/// Returns the mean similarity of matching cells inside the window left after dropping
		/// topBottomSkip rows and leftRightSkip columns at each edge. Both grids must have m1's
		/// dimensions, which the assert checks.
		/// </summary>
		private static double CalcColorSimilarity(List<List<Color>> m1, List<List<Color>> m2, int leftRightSkip = 0, int topBottomSkip = 0)
		{
			int count = m1.Count;
			int count2 = m1[0].Count;
			ErenLib.Util.Assert(m2.Count == count && m2[0].Count == count2);
			double num = 0.0;
			for (int i = topBottomSkip; i < count - topBottomSkip; i++)
			{
				List<Color> list = m1[i];
				List<Color> list2 = m2[i];
				for (int j = leftRightSkip; j < count2 - leftRightSkip; j++)
				{
					double num2 = list[j].xCalcSimilarity(list2[j]);
					num += num2;
				}
			}
			// Divides by the window's cell count. A 16x16 grid with skips of 3 columns and 2 rows
			// sums rows 2 to 13 and columns 3 to 12, giving 12 * 10 = 120 cells.
			return num / (double)((count - 2 * topBottomSkip) * (count2 - 2 * leftRightSkip));
		}

		private static List<EmojiItem> xMatchP1x1(List<EmojiItem> emojis, Color pixel)
		{
			if (emojis.Count < 2)
			{
				return emojis;
			}
			List<MatchSimilarity> list = xMatchP1x1_(emojis, pixel);
			list.Sort((MatchSimilarity l, MatchSimilarity r) => r.Similarity.CompareTo(l.Similarity));
			// Keeps the better half here rather than a third, so 7 candidates leave 3.
			int num = list.Count / 2;
			if (num < 1)
			{
				num = 1;
			}
			return list.Take(num).Select((MatchSimilarity x) => x.Emoji).ToList();
		}

		private static List<MatchSimilarity> xMatchP1x1_(List<EmojiItem> emojis, Color pixel)
		{
			List<MatchSimilarity> list = new List<MatchSimilarity>();
			foreach (EmojiItem emoji in emojis)
			{
				MatchSimilarity matchSimilarity = new MatchSimilarity
				{
					Emoji = emoji,
					Similarity = emoji.Pyramid.P1x1.xCalcSimilarity(pixel)
				};
				list.Add(matchSimilarity);
			}
			return list;
		}
	}
}
