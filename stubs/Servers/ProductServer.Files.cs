// The file transfer of the product server stand-in: tf/uploadfile2.ashx (multipart upload,
// download) and "?api=DownloadKnowledge" (delete). The TransferFileParamsEntity travels in one
// query value, serialized with its type name and base64-encoded; files are kept under
// files/{FileType}/ in the data dir. An empty reply body means success. /download/{name} serves
// the files put in download/ of the data dir.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.ShortcutLockShare;
using ErenLib;

namespace Servers
{
    public partial class ProductServer
    {
        private static TransferFileParamsEntity ReadParam(string base64)
        {
            var json = Encoding.UTF8.GetString(Convert.FromBase64String(base64.Replace('-', '+').Replace('_', '/')));
            return Util.DeserializeWithTypeName<TransferFileParamsEntity>(json);
        }

        private string FilePath(string fileType, string fileName)
        {
            return Path.Combine(_dataDir, "files", Safe(fileType), Safe(Path.GetFileName(fileName ?? "")));
        }

        /// <summary>
        /// Where a file of the request lives. A locked-shortcut pack is named by a
        /// FileDownloaderFnHelper parameter and kept per shop (sellerPubMain, in Tag).
        /// </summary>
        private string FilePath(TransferFileParamsEntity p)
        {
            if (p.FileType == TransferFileTypeEnum.LockOrWatchPart)
            {
                var d = FileDownloaderFnHelper.ParsePartFnParam(p.FileName);
                var shop = (d.Tag as string) ?? d.Seller;
                return Path.Combine(_dataDir, "files", p.FileType.ToString(), Safe(shop), Safe(Path.GetFileName(d.ServerPartFn)));
            }
            return FilePath(p.FileType.ToString(), p.FileName);
        }

        private void HandleFileTransfer(HttpListenerContext ctx)
        {
            var p = ReadParam(ctx.Request.QueryString[EaseTalkQsParamHelper.QS_THE_PARAM]);
            var path = FilePath(p);
            if (p.OpType == TransferFileOpTypeEnum.Download)
            {
                if (!File.Exists(path))
                {
                    ctx.Response.StatusCode = 404;
                    return;
                }
                var bytes = File.ReadAllBytes(path);
                ctx.Response.ContentType = "application/octet-stream";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                return;
            }
            var content = ReadMultipartFile(ctx.Request);
            lock (_lock)
            {
                if (p.OpType == TransferFileOpTypeEnum.UploadDontCover && File.Exists(path))
                {
                    WriteText(ctx, "file exists: " + p.FileName);
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, content);
                if (p.OpType == TransferFileOpTypeEnum.ShortCutLock)
                {
                    var d = FileDownloaderFnHelper.ParsePartFnParam(p.FileName);
                    var s = GetLock((d.Tag as string) ?? d.Seller);
                    s.IsLocked = d.IsLocked ?? s.IsLocked;
                    s.PartFn = Path.GetFileName(d.ServerPartFn);
                    s.Log.Add(DateTime.Now + " " + d.Seller + (s.IsLocked ? " lock " : " upload ") + s.PartFn);
                    SaveState();
                }
            }
        }

        /// <summary>/download/{name}: the file of that name in download/ of the data dir (the client's DownloadRoot).</summary>
        private void HandleDownload(HttpListenerContext ctx)
        {
            var name = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath.Substring("/download/".Length));
            var path = Path.Combine(_dataDir, "download", Safe(Path.GetFileName(name)));
            if (name.Length == 0 || !File.Exists(path))
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            var bytes = File.ReadAllBytes(path);
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private void HandleDelete(HttpListenerContext ctx)
        {
            var p = ReadParam(ctx.Request.QueryString["json"]);
            var path = FilePath(p);
            if (File.Exists(path)) File.Delete(path);
        }

        private static void WriteText(HttpListenerContext ctx, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The content of the one file part of a multipart/form-data body.</summary>
        private static byte[] ReadMultipartFile(HttpListenerRequest req)
        {
            byte[] body;
            using (var ms = new MemoryStream())
            {
                req.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            var boundary = req.ContentType.Split(';').Select(s => s.Trim())
                .First(s => s.StartsWith("boundary=")).Substring("boundary=".Length).Trim('"');
            var start = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), 0) + 4;
            var end = IndexOf(body, Encoding.ASCII.GetBytes("\r\n--" + boundary), start);
            var content = new byte[end - start];
            Array.Copy(body, start, content, 0, content.Length);
            return content;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
