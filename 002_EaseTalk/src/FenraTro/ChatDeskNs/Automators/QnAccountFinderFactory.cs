using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using EaseTalk.FenraTro.ChatDeskNs.Automators.QnAccountFinderNs;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators
{
    /// <summary>
    /// Gives the account finder for the running chat client's version (read from AliWorkbench.exe's
    /// file version); while no client runs, the finder of the newest layout.
    /// </summary>
    internal static class QnAccountFinderFactory
    {
        private static string _version;
        private static QnAccountFinder _finder;

        public static QnAccountFinder Finder
        {
            get
            {
                var version = GetRunningVersion();
                if (_finder == null || version != _version)
                {
                    _finder = Create(version);
                    _version = version;
                }
                return _finder;
            }
        }

        /// <summary>
        /// The finder for a version such as "7.70.06N" or "9.0.2.0" (its first three numbers); a
        /// version with fewer numbers, or none, counts as the newest.
        /// </summary>
        internal static QnAccountFinder Create(string version)
        {
            var n = Regex.Matches(version ?? "", @"\d+").Cast<Match>().Select(m => int.Parse(m.Value)).ToArray();
            if (n.Length < 3 || IsAtLeast(n, 9, 0, 0)) return new QnAccountFinderV9_00_00N();
            if (IsAtLeast(n, 7, 70, 6)) return new QnAccountFinderV7_70_06N();
            if (IsAtLeast(n, 7, 70, 2)) return new QnAccountFinderV7_70_02N();
            if (IsAtLeast(n, 7, 35, 80)) return new QnAccountFinderV7_35_80N();
            return new QnAccountFinderV7_21_00N();
        }

        private static bool IsAtLeast(int[] n, int major, int minor, int build)
        {
            if (n[0] != major) return n[0] > major;
            if (n[1] != minor) return n[1] > minor;
            return n[2] >= build;
        }

        private static string GetRunningVersion()
        {
            var p = Process.GetProcessesByName("AliWorkbench").FirstOrDefault();
            return p?.MainModule.FileVersionInfo.FileVersion;
        }
    }
}
