// Stand-in for the maker's ErenLib (not to be had): downloading a file.
using System.Net;

namespace ErenLib.Net
{
    public static partial class NetUtil
    {
        /// <summary>Downloads the address to the file; expectedLength is the size the caller expects (not checked).</summary>
        public static void DownFile(string url, string path, int expectedLength)
        {
            using (var wc = new WebClient())
            {
                wc.DownloadFile(url, path);
            }
        }
    }
}
