using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using ErenLib;
using ErenLib.Extensions;

namespace EaseTalk.HttpSvr
{
    /// <summary>
    /// The program's local HTTP endpoint on loopback. OPTIONS requests get the CORS preflight
    /// answer, a URL naming a file under the root folder gets that file, and any other request
    /// goes to EaseTalk.HttpSvr.{Name}Handler (Name: the URL's last segment without its "API"
    /// tail), whose static method named by the RequestAction query value gets the RequestData.
    /// </summary>
    public static class MyHttpServer
    {
        public static class Settings
        {
            public static Encoding DefaultEncoding = Encoding.UTF8;

            public static int Port = 30082;

            /// <summary>Folder the file requests are served from: its own, under the data folder, holding nothing else.</summary>
            public static string RootDir = PathEx.GetSubDirOfData("HttpRoot");

            /// <summary>Local file of a request URL, kept inside RootDir.</summary>
            public static string GetLocalFilePath(Uri u)
            {
                var root = Path.GetFullPath(RootDir);
                var path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(u.AbsolutePath).TrimStart('/')));
                return path.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? path : root;
            }
        }

        private static HttpListener _listener;

        public static bool IsRunning => _listener != null && _listener.IsListening;

        public static void Start()
        {
            if (IsRunning) return;
            try
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add("http://localhost:" + Settings.Port + "/");
                _listener.Start();
                new Thread(Loop) { IsBackground = true, Name = nameof(MyHttpServer) }.Start();
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(MyHttpServer), nameof(Start));
            }
        }

        public static void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        private static void Loop()
        {
            var listener = _listener;
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Dispatch(ctx));
            }
        }

        private static void Dispatch(HttpListenerContext ctx)
        {
            try
            {
                if (ctx.Request.HttpMethod == "OPTIONS")
                {
                    Handler.OptionsCORSHandle(ctx.Request.Url, ctx);
                }
                else if (File.Exists(Settings.GetLocalFilePath(ctx.Request.Url)))
                {
                    ctx.RspFile();
                }
                else
                {
                    var rdata = new RequestData(ctx);
                    Handler.Process(rdata, CallHandler);
                }
            }
            catch (Exception ex)
            {
                ctx.RspException(ex);
            }
            finally
            {
                try
                {
                    ctx.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private static object CallHandler(RequestData rdata)
        {
            var method = rdata.UploadEntityHandlerType.GetMethod(rdata.Action ?? "",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (method == null)
            {
                throw new Exception($"no action '{rdata.Action}' in {rdata.UploadEntityHandlerType.Name}");
            }
            return method.Invoke(null, new object[] { rdata });
        }
    }
}
