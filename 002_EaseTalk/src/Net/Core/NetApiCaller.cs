/*
 * Performs one request/response exchange with the server for a named API. Each call counts toward
 * a 10-minute call limit, may wait for ClientTimestamp to sync, and wraps the payload in an
 * UploadEntity stamped with the sync time and PcId. The payload is serialized with type names,
 * prefixed with the API name, zipped with the shared password and posted to the server. The reply
 * is unzipped and either read as an "error=" text or deserialized. Any exception becomes a
 * DownloadEntity carrying only Error, after the allowed retries.
 */
using System;
using ErenLib.Net;
using ErenLib;
using ErenLib.Misc;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Common;
using ErenLib.Extensions;
using System.IO;
using System.Runtime.CompilerServices;
using EaseTalkClientServerShare;

namespace EaseTalk.Net.Core
{
    public class NetApiCaller
    {
        private static DateTime _preInitTimeTime = DateTime.MinValue;
        private static DateTime _checkAttackStartTime= DateTime.MinValue;
        private static int _callCount = 0;
        const int AttackCount10Minute = 1000;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DownloadEntity<DownT> TransferData<UpT, DownT>(ApiNameEnum api, UpT updata, int timeoutms = 5000, int maxtry = 1, bool needWaitTimestamp = true)
        {
            try
            {
                CheckIsAttack();

                // Skipped while closing so shutdown calls do not block up to 100 seconds.
                if (needWaitTimestamp && !Params.IsAppClosing) ClientTimestamp.WaitForTimestampAcquiredEnsured();
                var url = string.Format("http://{0}/yy~", GetServerAddress(api));
                byte[] data = UpDataToByteArray(updata, api);

                using (var webc = new MyWebClient(timeoutms))
                {
                    byte[] resultbytes = webc.UploadData(url, data);
                    var r = DecodeDownloadEntity<DownT>(resultbytes);
                    // Server-reported errors are returned as they are and are not retried; only
                    // exceptions lead to a retry.
                    if (!r.IsOk())
                    {
                        Log.Error($@"NetApiCaller error: {api}, {r.Error}");
                        if (r.Error.StartsWith(_errpt) && (DateTime.Now - _preInitTimeTime).TotalSeconds > 60)
                        {
                            _preInitTimeTime = DateTime.Now;
                        }
                    }

                    return r;
                }
            }
            catch (Exception ex)
            {
                Log.Error($@"NetApiCaller {api}: {ex.Message}");
                maxtry--;
                if (maxtry <= 0)
                {
                    return new DownloadEntity<DownT> { Error = ex.Message };
                }
                System.Threading.Thread.Sleep(500);
                // Each retry re-enters CheckIsAttack, so it also counts toward the call limit.
                return TransferData<UpT, DownT>(api, updata, timeoutms, maxtry, needWaitTimestamp);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CheckIsAttack()
        {
            // The MinValue start makes the first call open a window; the call that opens a window
            // resets the count and is not counted.
            if(_checkAttackStartTime.xIsTimeElapseMoreThanMinute(10))
            {
                _checkAttackStartTime = DateTime.Now;
                _callCount = 0;
            }
            else
            {
                ++_callCount;
                // Within one window the 1001st counted call throws; TransferData catches it and
                // returns it as an Error.
                if(_callCount > AttackCount10Minute)
                {
                    throw new Exception("检测到疑似攻击行为");
                }
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetServerAddress(ApiNameEnum a)
        {
            switch (a)
            {
                // These two APIs go to RealServer; all others use Server.
                case ApiNameEnum.TellevanGetServerHistory:
                case ApiNameEnum.CreateAnon:
                    return Params.RealServer;
                default:
                    return Params.Server;
            }
        }

        private const string _errpt = "error=";

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DownloadEntity<T2> DecodeDownloadEntity<T2>(byte[] bools)
        {
            // Example: a decoded "error=timeout" gives Error "timeout" and default Data.
            var s0 = Zip.UnZipFromMemoryStream(new MemoryStream(bools), ShareParams.Password);
            if (s0.StartsWith(_errpt))
            {
                return new DownloadEntity<T2> { Data = default(T2), Error = s0.Substring(_errpt.Length) };
            }
            else
            {
                return Util.DeserializeWithTypeName<DownloadEntity<T2>>(s0);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] UpDataToByteArray<UpT>(UpT memo, ApiNameEnum api)
        {
            var st1 = GetUploadEntity(memo, 90503);
            var s0 = Util.SerializeWithTypeName(st1);
            // Produces text of the form api=Name&{"json":...}, so the API name is readable once
            // unzipped.
            s0 = string.Format("api={0}&{{\"json\":{1}}}", api, s0);

            return Zip.ZipStringToByteArray(s0, ShareParams.Password, true, 6);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static UploadEntity<UpT> GetUploadEntity<UpT>(UpT memo, int version)
        {
            var st1 = new UploadEntity<UpT>
            {
                Timestamp = ClientTimestamp.SyncTimestampGmt,
                PcId = Params.PcId,
                Data = memo,
                Version = version,
            };
            return st1;
        }
    }
}
