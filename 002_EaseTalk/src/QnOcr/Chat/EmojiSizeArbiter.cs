/*
 * Decides whether a region's size, after scaling by the magnification reciprocals, fits an emoji:
 * width 30 to 68, height 33 to 68 and area 1740 to 4217, all inclusive.
 */
using ErenLib.Misc;

namespace EaseTalk.QnOcr.Chat
{
	internal static class EmojiSizeArbiter
	{
		private const double Tolerance = 0.0625;

		private const int MaxWidth = 64;

		private const int MinWidth = 32;

		private const int MaxHeight = 64;

		private const int MinHeight = 36;

		private const int MaxArea = 3969;

		private const int MinArea = 1856;

		/// <summary>
		/// Each tolerant bound is the strict bound widened by Tolerance and truncated, for example
		/// 64 * 1.0625 = 68, 36 * 0.9375 = 33.75 giving 33, and 3969 * 1.0625 = 4217.06 giving
		/// 4217.
		/// </summary>
		private const int TolMaxWidth = 68;

		private const int TolMinWidth = 30;

		private const int TolMaxHeight = 68;

		private const int TolMinHeight = 33;

		private const int TolMaxArea = 4217;

		private const int TolMinArea = 1740;

		public static bool xCertainCandidate(int rawW, int rawH)
		{
			bool result = false;
			// Scaled sizes are truncated, so with a reciprocal of 0.8 a raw width of 80 becomes
			// 64.
			rawW = (int)((double)rawW * ComputerInfo.XMagnifyReciprocal);
			rawH = (int)((double)rawH * ComputerInfo.YMagnifyReciprocal);
			if (rawW <= 68 && rawW >= 30 && rawH <= 68 && rawH >= 33)
			{
				int num = rawW * rawH;
				result = (num <= 4217 && num >= 1740);
			}
			return result;
		}
	}
}
