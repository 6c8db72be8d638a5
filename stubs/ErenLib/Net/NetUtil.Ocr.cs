// Stand-in for the maker's ErenLib (not to be had): a plain GET that returns the reply text, and
// finding a free TCP port (the OCR server client).
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace ErenLib.Net
{
    public static partial class NetUtil
    {
        /// <summary>GETs the address and returns the body read with the encoding; null when the request fails.</summary>
        public static string DownHtmlWithGet(string url, Encoding encoding, int timeoutMs)
        {
            return DownHtmlWithGet(url, encoding, out _, out _, timeoutMs);
        }

        /// <summary>GETs the address; ok tells whether a reply came, errMsg holds the failure otherwise (and the body is null).</summary>
        public static string DownHtmlWithGet(string url, Encoding encoding, out bool ok, out string errMsg, int timeoutMs)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "GET";
                req.Timeout = timeoutMs;
                req.ReadWriteTimeout = timeoutMs;
                req.Proxy = null;
                using (var resp = req.GetResponse())
                using (var reader = new StreamReader(resp.GetResponseStream(), encoding))
                {
                    var html = reader.ReadToEnd();
                    ok = true;
                    errMsg = null;
                    return html;
                }
            }
            catch (Exception ex)
            {
                ok = false;
                errMsg = ex.Message;
                return null;
            }
        }

        /// <summary>The first port from startPort up that no TCP listener or connection on this machine uses.</summary>
        public static int FindNextAvailableTCPPort(int startPort)
        {
            var props = IPGlobalProperties.GetIPGlobalProperties();
            var used = new System.Collections.Generic.HashSet<int>();
            foreach (var ep in props.GetActiveTcpListeners()) used.Add(ep.Port);
            foreach (var c in props.GetActiveTcpConnections()) used.Add(c.LocalEndPoint.Port);
            for (var port = startPort; port <= IPEndPoint.MaxPort; port++)
            {
                if (!used.Contains(port)) return port;
            }
            throw new InvalidOperationException("no free TCP port from " + startPort);
        }
    }
}
