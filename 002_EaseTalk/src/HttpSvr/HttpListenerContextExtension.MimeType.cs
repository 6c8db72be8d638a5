/*
 * Maps a file path's extension to a MIME type through the ExtMineDict table, falling back to a
 * default string for unlisted extensions.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace EaseTalk.HttpSvr {
    internal static partial class HttpListenerContextExtension {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMimeType(string path) {
            string extension = Path.GetExtension(path);
            string defaultMime = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(35298);
            // The lookup key keeps the leading dot, for example ".html"; a path with no extension
            // gives an empty key.
            return ExtMineDict.ContainsKey(extension) ? ExtMineDict[extension] : defaultMime;
        }
    }
}
