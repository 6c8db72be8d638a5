/*
 * Uploads a local file to the server's transfer endpoint through WebClient.UploadFile, with the
 * transfer parameters serialized into the query string. The public Upload fills a
 * TransferFileParamsEntity from the file name, file type and operation, with
 * UploadGenerallyOverWrite as the default, and hands it to the private Upload. The private Upload
 * sends the request and reads the response as UTF-8 text. An empty body means success.
 * ZipAndUploadShortcutFile zips one file, names it through
 * FileDownloaderFnHelper.CreatePartFnParam, the same helper the downloader uses, and uploads it as
 * a LockOrWatchPart with the ShortCutLock operation, returning null on success or an error text.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using EaseTalkClientServerShare.Entity;

using ErenLib;
using EaseTalk.Common;
using ErenLib.Extensions;
using EaseTalkClientServerShare.ShortcutLockShare;
using EaseTalk.Net.Core;
namespace EaseTalk.Net.FileTransfer
{
    class FileUploader
    {
        public static void Test()
        {
            string fn = @"data/adIdea.jpg";
            // Stamps the test entity with ClientTimestamp.SyncTimestampGmt, while the other
            // builders use BatTime.NowUtcTicks.
            TransferFileParamsEntity param = new TransferFileParamsEntity
            {
                ClientId = Params.InstanceGuid,
                FileName = "FN100_ImageTest1adIdea.jpg",
                FileType = TransferFileTypeEnum.ImageFile70,
                Timestamp = ClientTimestamp.SyncTimestampGmt,
                Version = 90503,
                OpType = TransferFileOpTypeEnum.UploadGenerallyOverWrite,
            };
            Upload(fn, param);
        }
        /// <summary>
        /// return false if fail
        /// </summary>
        /// <param name="fullfn"></param>
        /// <param name="fileType"></param>
        /// <param name="optype"></param>
        /// <returns></returns>
        public static bool Upload(string fullfn, TransferFileTypeEnum fileType, TransferFileOpTypeEnum optype = TransferFileOpTypeEnum.UploadGenerallyOverWrite)
        {
            // Only the file-name part reaches the server, so "C:\x\a.jpg" is sent as "a.jpg" and
            // the local directory is not part of the request.
            string fn = Path.GetFileName(fullfn);

            TransferFileParamsEntity param = new TransferFileParamsEntity
            {
                ClientId = Params.InstanceGuid,
                FileName = fn,
                FileType = fileType,
                Timestamp = BatTime.NowUtcTicks,
                Version = 90503,
                OpType = optype,
            };
            return Upload(fullfn, param);

        }
        /// <summary>
        /// an empty response string means the upload succeeded, anything else is logged as an error
        /// </summary>
        /// <param name="fnLocalFull">local file</param>
        /// <param name="param">transfer parameters</param>
        /// <returns>if upload successful</returns>

        private static bool Upload(string fnLocalFull, TransferFileParamsEntity param)
        {
            bool ret = false;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.QueryString.Add(EaseTalkQsParamHelper.QS_THE_PARAM, Util.SerializeWithTypeName(param).xToHtmlBase64String());
                    // The file is sent as a multipart POST to the same handler the downloader
                    // uses, and the server's reply body comes back as bytes.
                    byte[] resp = client.UploadFile(string.Format("http://{0}/tf/uploadfile2.ashx", Params.Server), fnLocalFull);
                    string respString = Encoding.UTF8.GetString(resp);
                    // The response protocol: empty text means the upload succeeded, and any text
                    // is treated as a server-side error.
                    if (string.IsNullOrEmpty(respString))
                    {
                        ret = true;
                    }
                    else
                    {

                        // Logs the failure with the local path and the serialized parameters so
                        // the rejected request can be traced.
                        Log.Error(string.Format( "FSLK:RsuTZACUvWMHmDtrGntCLufuD,fn:{1}, param:{2}",respString , fnLocalFull, Util.SerializeWithTypeName(param))
                            , "FSLK:zfDfsrbT","FSLK:gwsACgwJ");
                        ret = false;
                    }
                }

            }
            catch (Exception e)
            {
                // Exceptions from reading the file or from the request are logged and turned into
                // false.
                Log.Exception(e, "FSLK:zfDfsrbT","FSLK:gwsACgwJ");
                ret = false;
            }

            return ret;

        }
        /// <summary>
        /// zip and upload lock fn (main part fullfn) ,fn can be overwrite,forexample @data\\SendOffers_model3174.ex
        /// </summary>
        /// <param name="seller"></param>
        /// <param name="fullFn"></param>
        /// <param name="serverPartFn"></param>
        /// <param name="islock"></param>
        /// <param name="sellerPubMain"></param>
        /// <returns>null if success, otherwise the error</returns>
        internal static string ZipAndUploadShortcutFile(string seller, string fullFn, string serverPartFn, bool islock ,string sellerPubMain)
        {
            string error = null;
            try
            {
                // The zip is named from serverPartFn without its extension plus
                // Consts.BatZipExtension; for example "part1.ex" becomes "part1" followed by that
                // extension.
                string zip = Path.GetFileNameWithoutExtension(serverPartFn) + Consts.BatZipExtension;
                // Uploads the returned zip path, not fullFn.
                string zipFull = ErenLib.Misc.Zip.ZipOneFile(fullFn,zip);
                // The server name is built from seller, part name, lock flag and sellerPubMain,
                // the same helper the downloader calls with a null flag.
                string fnParam =  FileDownloaderFnHelper.CreatePartFnParam(seller, serverPartFn, islock, sellerPubMain);

                TransferFileParamsEntity param = new TransferFileParamsEntity
                {
                    ClientId = Params.InstanceGuid,
                    FileName = fnParam,
                    FileType = TransferFileTypeEnum.LockOrWatchPart,
                    Timestamp = BatTime.NowUtcTicks,
                    Version = 90503,
                    OpType = TransferFileOpTypeEnum.ShortCutLock,
                };
                // A false from Upload becomes a fixed error code, so the caller gets a non-null
                // value for both rejection and exception.
                bool r = Upload(zipFull, param);
                if (!r) error = "FSLK:eCAkQugjCA";
            }
            catch (Exception e)
            {
                Log.Exception(e, "FSLK:CcDqgBTASL","FSLK:gwsACgwJ");
                // The exception message is returned as the error text instead of being rethrown.
                error = e.Message;
            }
            return error;
        }
    }
}
