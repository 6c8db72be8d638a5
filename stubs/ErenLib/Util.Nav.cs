// Stand-in for the maker's ErenLib (not to be had): opening a web address, and asserts that carry
// the obfuscator's extra tags.
using System.Diagnostics;

namespace ErenLib
{
    public static partial class Util
    {
        /// <summary>Opens the address in the default browser.</summary>
        public static void Nav(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        public static void Assert(bool condition, string msg, params object[] tags)
        {
            if (!condition)
            {
                Log.Error(msg, tags);
                throw new AssertException(string.IsNullOrEmpty(msg) ? "Assert failed" : msg);
            }
        }
    }
}
