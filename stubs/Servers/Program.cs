// Stand-in for the two servers that can't be had, on loopback: the product's own server
// (ProductServer: POST /yy~ and tf/uploadfile2.ashx) and the Taobao TOP gateway (TopGateway:
// /router/rest). Run: mono Servers.exe [port] [dataDir]
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Servers
{
    public class ServerHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public int Port { get; }
        public string DataDir { get; }
        public ProductServer Product { get; }
        public TopGateway Top { get; }

        private ServerHost(int port, string dataDir)
        {
            Port = port;
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            Top = new TopGateway(DataDir);
            Product = new ProductServer(DataDir) { HoldsSsk = Top.HasSession };
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        /// <summary>Starts both servers on 127.0.0.1:port, keeping their data under dataDir.</summary>
        public static ServerHost Start(int port, string dataDir)
        {
            var host = new ServerHost(port, dataDir);
            host._listener.Start();
            new Thread(host.Loop) { IsBackground = true, Name = "Servers" }.Start();
            return host;
        }

        private void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            try
            {
                var path = ctx.Request.Url.AbsolutePath;
                if (path.StartsWith("/router/rest", StringComparison.OrdinalIgnoreCase)) Top.Handle(ctx);
                else Product.Handle(ctx);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    ctx.Response.StatusCode = 500;
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 30081;
            string dir = args.Length > 1 ? args[1] : "ServersData";
            using (Start(port, dir))
            {
                Console.WriteLine("Servers listening on http://127.0.0.1:" + port + "/  (data: " + Path.GetFullPath(dir) + ")");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
