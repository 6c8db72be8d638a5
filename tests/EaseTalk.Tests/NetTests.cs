using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using EaseTalk.HttpSvr;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The local HTTP endpoint here; the link to the product server in NetTests.Server.cs.
    /// </summary>
    public partial class NetTests
    {
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void LocalHttpServerAnswersPreflightAndReportsAMissingHandlerAsJson()
        {
            MyHttpServer.Settings.Port = FreePort();
            MyHttpServer.Start();
            try
            {
                var url = "http://localhost:" + MyHttpServer.Settings.Port + "/";
                var req = (HttpWebRequest)WebRequest.Create(url + "LoginAPI");
                req.Method = "OPTIONS";
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var r = new StreamReader(resp.GetResponseStream()))
                {
                    Assert.Equal("{\"errDesc\":null,\"data\":\"yes\"}", r.ReadToEnd());
                }

                using (var wc = new WebClient())
                {
                    var json = wc.DownloadString(url + "NoSuchAPI?RequestAction=Get");
                    Assert.DoesNotContain("\"errDesc\":null", json);
                    Assert.Contains("\"data\":null", json);
                }
            }
            finally
            {
                MyHttpServer.Stop();
            }
        }
    }
}
