// Stand-in for the maker's ErenLib (not to be had): facts about the running system.
using System.Globalization;

namespace ErenLib.Misc
{
    public static class OsInfo
    {
        public static bool IsChineseSimplifiedOs()
        {
            return CultureInfo.InstalledUICulture.Name == "zh-CN";
        }
    }
}
