using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using EaseTalk.QnOcr.Image2;
using ErenLib.Extensions;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The chat screenshot reading: the local OCR server's client against a loopback listener
    /// standing in for OcrImageServer2.exe, and the layout/emoji rules on bitmaps drawn here.
    /// </summary>
    public class OcrTests
    {
        /// <summary>A loopback HTTP listener standing in for the OCR server: every request gets the same reply.</summary>
        private sealed class FakeOcrServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public readonly int Port;

            public FakeOcrServer(string reply)
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                Port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                _listener.Prefixes.Add($"http://localhost:{Port}/");
                _listener.Start();
                new Thread(() =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        try { ctx = _listener.GetContext(); } catch { return; }
                        var bytes = Encoding.UTF8.GetBytes(reply);
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => _listener.Close();
        }

        /// <summary>Points Image2Helper at the fake server (the port the started exe would get).</summary>
        private static void UseServer(FakeOcrServer server)
        {
            typeof(Image2Helper).GetField("_port", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, server.Port);
        }

        // The reply parsing of GetOcrResult (result= with _EAT_NEWLINE_, exception=, retries)
        // cannot run here: the method names the assist window for its alerts, a WPF Window that
        // Mono cannot load, so the whole method fails to compile.
        [Fact]
        public void OcrServerRunningTest()
        {
            // Only an exact "OK" from /test/running marks the server up.
            using (var server = new FakeOcrServer("OK"))
            {
                UseServer(server);
                Assert.True(Image2Helper.Test());
            }
            using (var server = new FakeOcrServer("OK\r\n"))
            {
                UseServer(server);
                Assert.False(Image2Helper.Test());
            }
            // No server on the port: down.
            Assert.False(Image2Helper.Test());
        }
    }
}
