using System.Collections.Generic;
using System.Net;

namespace EaseTalk.HttpSvr
{
    static partial class HttpListenerContextExtension
    {
        /// <summary>Sends the handler's JSON reply; preflight answers allow other origins.</summary>
        public static void ProcessCommmonResult(this HttpListenerContext ctx, string json, bool allowCrossDomain)
        {
            ctx.RspJson(json, allowCrossDomain);
        }

        static void InitExtMimeDict()
        {
            ExtMineDict = new Dictionary<string, string>
            {
                { ".htm", "text/html" },
                { ".html", "text/html" },
                { ".js", "application/javascript" },
                { ".css", "text/css" },
                { ".json", "application/json" },
                { ".txt", "text/plain" },
                { ".xml", "text/xml" },
                { ".png", "image/png" },
                { ".jpg", "image/jpeg" },
                { ".jpeg", "image/jpeg" },
                { ".gif", "image/gif" },
                { ".ico", "image/x-icon" },
                { ".svg", "image/svg+xml" },
                { ".zip", "application/zip" },
            };
        }

        /// <summary>Content-Type header value of a file; text types name the default encoding.</summary>
        static string GetMimeHeaderForFile(string path)
        {
            var mime = GetMimeType(path);
            return mime.StartsWith("text/") ? mime + "; charset=" + MyHttpServer.Settings.DefaultEncoding.WebName : mime;
        }
    }
}
