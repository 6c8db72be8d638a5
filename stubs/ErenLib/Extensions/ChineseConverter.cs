// Stand-in for the maker's ErenLib (not to be had): traditional to simplified Chinese through the
// framework's VB runtime (LCMapString on Windows).
using Microsoft.VisualBasic;

namespace ErenLib.Extensions
{
    public static class ChineseConverter
    {
        private const int LocaleZhCn = 2052;

        public static string ToSimplified(string s)
        {
            try
            {
                return Strings.StrConv(s, VbStrConv.SimplifiedChinese, LocaleZhCn);
            }
            catch (System.Exception)
            {
                // Mono's VB runtime has no LCMapString: the text stays as it is there.
                return s;
            }
        }
    }
}
