// Stand-in for the maker's ErenLib (not to be had): the screen's display scaling (DPI over 96),
// by which screenshots of the chat window are larger than at 100%.
using System;
using System.Drawing;

namespace ErenLib.Misc
{
    public static class ComputerInfo
    {
        private static readonly Lazy<PointF> _magnify = new Lazy<PointF>(() =>
        {
            try
            {
                using (var g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return new PointF(g.DpiX / 96f, g.DpiY / 96f);
                }
            }
            catch (Exception)
            {
                // No screen to ask (e.g. a service or a test run): 100%.
                return new PointF(1f, 1f);
            }
        });

        public static double XMagnify => _magnify.Value.X;

        public static double YMagnify => _magnify.Value.Y;

        public static double XMagnifyReciprocal => 1.0 / XMagnify;

        public static double YMagnifyReciprocal => 1.0 / YMagnify;
    }
}
