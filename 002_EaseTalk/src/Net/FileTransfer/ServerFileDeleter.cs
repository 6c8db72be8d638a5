/*
 * Asks the server to delete a stored file by name and reports success as a boolean. Delete builds
 * a TransferFileParamsEntity from just the file name, and TellToServer sends it as base64 JSON in
 * the query string of a GET to the server root. An empty reply body means success; any other body
 * or an exception is logged and yields false. DeleteKnowledgeImageAsync runs the same request on a
 * long-running task and only logs failures, so the caller gets no result.
 */
using ErenLib.Extensions;
using ErenLib;
using EaseTalk.Common;
using EaseTalkClientServerShare;
using System.IO;
using EaseTalkClientServerShare.Entity;
using System.Net;
using System.Text;
using System.Runtime.CompilerServices;

namespace EaseTalk.Net.FileTransfer
{
    class ServerFileDeleter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteKnowledgeImageAsync(string fn)
        {
            TaskEx2.RunLong(() =>
            {
                try
                {
                    // The bool result is discarded here; failures only show up in the log.
                    Delete(fn, TransferFileTypeEnum.Knowledge);
                }
                catch (System.Exception ex)
                {
                    Log.Exception(ex);
                }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Delete(string fn, TransferFileTypeEnum filetype)
        {
            // Only the name is sent, e.g. a full path ending in a.png becomes "a.png", so the
            // server matches by name within the file type.
            var fn1 = Path.GetFileName(fn);
            var param = new TransferFileParamsEntity
            {
                ClientId = Params.InstanceGuid,
                FileName = fn1,
                FileType = filetype,
                Timestamp = BatTime.NowUtcTicks,
                Version = 90503,
                OpType = TransferFileOpTypeEnum.AskToDeleteJustLeaveOne,
            };

            return TellToServer(param);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TellToServer(TransferFileParamsEntity param)
        {
            var ret = false;
            try
            {
                using (WebClient webc = new WebClient())
                {
                    webc.QueryString.Add("json", Util.SerializeWithTypeName(param).xToHtmlBase64String());
                    // The api name rides in QueryString too: Mono's WebClient drops QueryString when
                    // the address already has a query.
                    webc.QueryString.Add("api", "DownloadKnowledge");
                    var resultbytes = webc.DownloadData(string.Format("http://{0}/", Params.Server));
                    var rt = Encoding.UTF8.GetString(resultbytes);
                    // The server signals success with an empty body; any text it returns is
                    // treated as an error message.
                    if (string.IsNullOrEmpty(rt))
                    {
                        ret = true;
                    }
                    else
                    {
                        // Logs the serialized parameters as well, so the failing file name and
                        // type can be seen.
                        Log.Error($"ServerFileDeleter error: {rt}, {Util.SerializeWithTypeName(param)}");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Exception(ex);
            }

            return ret;
        }
    }

}
