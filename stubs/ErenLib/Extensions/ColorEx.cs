// Stand-in for the maker's ErenLib (not to be had): colour comparison.
using System;
using System.Drawing;

namespace ErenLib.Extensions
{
    public static class ColorEx
    {
        /// <summary>
        /// 1 for the same red, green and blue, falling to 0 at the farthest pair (black and white):
        /// one minus the RGB distance over its largest value. Alpha is not compared.
        /// </summary>
        public static double xCalcSimilarity(this Color a, Color b)
        {
            int dr = a.R - b.R, dg = a.G - b.G, db = a.B - b.B;
            return 1.0 - Math.Sqrt(dr * dr + dg * dg + db * db) / Math.Sqrt(3 * 255.0 * 255.0);
        }
    }
}
