// Stand-in for the maker's ErenLib (not to be had): downloading a file.
using System.IO;
using System.Net;

namespace ErenLib.Net
{
    public static class NetUtil
    {
        /// <summary>Downloads url into fn; a download whose size differs from size is deleted.</summary>
        public static void DownFile(string url, string fn, int size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fn));
            using (var client = new WebClient())
                client.DownloadFile(url, fn);
            if (new FileInfo(fn).Length != size) File.Delete(fn);
        }
    }
}
