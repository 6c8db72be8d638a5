/*
 * Extension methods that answer an HttpListener request: serve a local file chosen from the
 * request URL, or write text, HTML, JSON, XML or an exception message as the body. The file, HTML,
 * JSON and XML paths all end in the same pattern as RspText: set headers and ContentLength64,
 * write the whole byte buffer in one call, then close the output stream. When that write fails,
 * the response is marked 500 and closed instead. The static constructor runs InitExtMimeDict
 * before any member of the class is first used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;

using vJiGl01UUJfXfNWas3;

namespace EaseTalk.HttpSvr
{
    static partial class HttpListenerContextExtension
    {
        /// <summary>
        /// Map of string pairs shared by every request; it is not locked, so it should only be
        /// written during static initialisation.
        /// </summary>
        static Dictionary<string, string> ExtMineDict;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveRequestToFile(this HttpListenerContext ctx, string path)
        {
            // The request input stream cannot seek, so after this call the body can't be read
            // again by other code.
            ErenLib.Extensions.FileEx.SaveToFile(path, ctx.Request.InputStream);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RspFile(this HttpListenerContext ctx)
        {
            try
            {
                // The URL is mapped to a disk path by the server settings; any exception here goes
                // to the outer catch and becomes a 500 response.
                var path = MyHttpServer.Settings.GetLocalFilePath(ctx.Request.Url);
                if (File.Exists(path))
                {
                    byte[] fileData = null;
                    int length;
                    // The whole file is read into memory so its exact length can be sent as
                    // ContentLength64 before the body.
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        length = (int)stream.Length;
                        fileData = new byte[length];
                        stream.Read(fileData, 0, length);
                    }
                    ctx.Response.AddHeader(DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150244), GetMimeHeaderForFile(path));
                    // HttpListener sends headers on the first write, so the length and header must
                    // be set before writing to the output stream.
                    ctx.Response.ContentLength64 = length;
                    Stream s = ctx.Response.OutputStream;
                    try
                    {
                        s.Write(fileData, 0, length);
                        s.Close();
                    }
                    catch (Exception ex)
                    {
                        ctx.Response.StatusCode = 500;
                        ctx.Response.Close();
                        ErenLib.Log.Exception(ex, DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150272), DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150290), 54);
                    }
                }
                else
                {
                    // A missing file gets a 404 with an empty body; the Close below sends it.
                    ctx.Response.StatusCode = 404;
                    ErenLib.Log.Error(DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150426) + path, DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150272), DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150290), 60);
                }
                // Also reached after a successful write or after the 500 path, so both closes run
                // in those cases.
                ctx.Response.Close();
            }
            catch (Exception ex)
            {
                // RspException sends status 500 with the exception message as the body.
                ctx.RspException(ex);
                ErenLib.Log.Exception(ex, DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150272), DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150290), 67);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RspText(this HttpListenerContext ctx, string txt, string contentType = null, bool allowCrossDomain = false)
        {
            // ContentLength64 below is the encoded byte count, not the character count. For
            // example, with UTF-8, "héllo" gives 6 bytes for 5 characters.
            var data = MyHttpServer.Settings.DefaultEncoding.GetBytes(txt);
            // A null or empty content type falls back to the same default type that RspException
            // uses; a fixed suffix is then appended to every type.
            if (string.IsNullOrEmpty(contentType)) contentType = DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(36192);
            contentType += DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150458);
            ctx.Response.AddHeader(DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150244), contentType);
            // Adds three extra response headers only when the caller asks for cross-domain access,
            // as RspJson can.
            if (allowCrossDomain)
            {
                ctx.Response.AddHeader(DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150490), DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150550));
                ctx.Response.AddHeader(DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150626), DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(7392));
                ctx.Response.AddHeader(DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150684), DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150744));
            }
            ctx.Response.ContentLength64 = data.Length;
            var s = ctx.Response.OutputStream;
            try
            {
                s.Write(data, 0, data.Length);
                s.Close();
            }
            catch (Exception ex)
            {
                ctx.Response.StatusCode = 500;
                ctx.Response.Close();
                ErenLib.Log.Exception(ex, DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150780), DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150290), 105);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RspHtml(this HttpListenerContext ctx, string txt)
        {
            // Same as RspText with a fixed content type and no cross-domain headers.
            ctx.RspText(txt, DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(7582));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RspJson(this HttpListenerContext ctx, string txt, bool allowCrossDomain = false)
        {
            ctx.RspText(txt, DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150798), allowCrossDomain);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RspXml(this HttpListenerContext ctx, string txt)
        {
            ctx.RspText(txt, DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150820));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RspException(this HttpListenerContext ctx, Exception exp)
        {
            // The status is set first because it cannot change once the body starts to go out.
            ctx.Response.StatusCode = 500;
            // Always UTF-8, unlike RspText, which uses the server's default encoding.
            var data = Encoding.UTF8.GetBytes(exp.Message);
            ctx.Response.AddHeader(DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150244), DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(36192));
            ctx.Response.ContentLength64 = data.Length;
            var s = ctx.Response.OutputStream;
            try
            {
                s.Write(data, 0, data.Length);
                s.Close();
                // The original exception is logged only after the message has been written; if the
                // write fails, the write error is logged instead.
                ErenLib.Log.Exception(exp, DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150868), DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150290), 145);
            }
            catch (Exception ex)
            {
                ctx.Response.StatusCode = 500;
                ctx.Response.Close();
                ErenLib.Log.Exception(ex, DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150868), DyyVDbaRvM1YfIq9il.IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(150290), 151);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static HttpListenerContextExtension()
        {
            InitExtMimeDict();
        }
    }
}
