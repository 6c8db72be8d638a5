/*
 * Holds one seller's app credentials and session key for calls through a single shared TOP client,
 * counts the calls made with it, and sorts error responses. CreateIfValid builds an instance only
 * when session key text is present; the constructor then creates the client and a TopCoder bound
 * to the new key. TestSskAndSave probes the key with a seller lookup for the nick field and writes
 * the result into Ssk, so IsSskInvalid reflects the latest probe. Static predicates classify
 * responses by sub-error code, and two static methods build a sub app key from a numeric seed.
 */
using ErenLib.Wpf.Extensions;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Top.Api;
using ErenLib.Misc;
using EaseTalkClientServerShare;
using Top.Api.Request;
using EaseTalk.Net.Api;
using EaseTalk.Common;

namespace EaseTalk.TopApi
{
    public class TopKey
    {
        /// <summary>
        /// True when there is no key text or the last recorded status is Invalid; Unknown and Error
        /// statuses do not count as invalid.
        /// </summary>
        public bool IsSskInvalid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return string.IsNullOrEmpty(Ssk?.Text) || Ssk.Status == SskStatusEnum.Invalid;
            }
        }

        public readonly string SellerMain;

        public readonly string Key;

        public readonly string Secret;

        public SessionKey Ssk;

        public readonly TopCoder Coder;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SskStatusEnum TestSskAndSave(bool alwaysShowFailTip = false)
        {
            // The probe result is handed to SetStatus, and the stored Ssk.Status is returned
            // rather than the raw probe value.
            SskStatusEnum status = TestSsk(this, alwaysShowFailTip);
            Ssk.SetStatus(status, SellerMain, alwaysShowFailTip);
            return Ssk.Status;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TopKey CreateIfValid(string sellerMain, string sskText, Action onSuccess)
        {
            // Stays null when sskText is null or empty, and onSuccess is then not invoked;
            // otherwise every key gets the same app key and secret, whatever the seller.
            TopKey k = null;
            if (!string.IsNullOrEmpty(sskText))
            {
                k = new TopKey(sellerMain, ZskfKey, "YOUR_APP_SECRET", sskText);
                onSuccess?.Invoke();
            }
            return k;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsForCreateDesk_Invalid_AccesscontrolExpired(TopResponse resp)
        {
            // Compares the sub-error code exactly, unlike the DownCmd variant, which searches the
            // whole response body for the same code.
            return resp?.IsError == true && resp?.SubErrCode == "isv.invalid-appkey";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsForDownCmd_Invalid_AccesscontrolExpired(TopResponse resp)
        {
            // The first test also rules out a null resp, so reading Body after it cannot
            // dereference null.
            return resp?.IsError == true && resp.Body.Contains("isv.invalid-appkey");
        }

        /// <summary>
        /// The gateway (the relay, "SP") failed inside itself; the session key is not to be trusted.
        /// </summary>
        public static bool IsSpInternalError(TopResponse resp)
        {
            return resp?.IsError == true && resp.SubErrCode == "isp.sp-internal-error";
        }

        /// <summary>
        /// The gateway could not reach the service behind it; repeating the call will not help, and
        /// it says nothing about the session key.
        /// </summary>
        public static bool IsForceContactSpFailedError(TopResponse resp)
        {
            return resp?.IsError == true && resp.SubErrCode == "isp.force-contact-sp-failed";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static SskStatusEnum TestSsk(TopKey k, bool alwaysShowFailTip)
        {
            // Each branch below assigns status, so Unknown is never returned; only the
            // invalid-appkey code yields Invalid, while other error responses and exceptions yield
            // Error.
            SskStatusEnum status = SskStatusEnum.Unknown;
            Top.Api.Response.UserSellerGetResponse resp = null;
            try
            {
                var cli = k.GetClient();
                var req = new Top.Api.Request.UserSellerGetRequest();
                req.Fields = "nick";
                resp = cli.Execute(req, k.Ssk.Text);
                if (IsForCreateDesk_Invalid_AccesscontrolExpired(resp))
                {
                    status = SskStatusEnum.Invalid;
                }
                else if (!resp.IsError)
                {
                    status = SskStatusEnum.Ok;
                }
                else
                {
                    status = SskStatusEnum.Error; // 网络不通等其它情况
                }
            }
            catch (Exception e)
            {
                status = SskStatusEnum.Error; // 请求异常
                ErenLib.Log.Exception(e);
                // resp is still null here when Execute itself threw, hence the null-conditional
                // read.
                ErenLib.Log.Info("resp: " + resp?.Body);
            }
            return status;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private TopKey(string sellerMain, string key, string secret, string sskText)
        {
            _callCount = 0;
            this.SellerMain = sellerMain;
            this.Key = key;
            this.Secret = secret;
            this.Ssk = new SessionKey(sskText);
            // One client per key, built from Params.TopServerUrl, and handed out by GetClient for
            // every later call.
            this._client = new DefaultTopClient(Params.TopServerUrl, this.Key, this.Secret);
            this.Coder = new TopCoder(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetSubAppKeyButMaybeFaked(int num)
        {
            if (Params.IsGuiYang())
            {
                return "FAKED_SERVER_URL";
            }
            var key = GetTrueSubKey(num);
            // Drops the three characters at indexes 29 to 31 of the assembled key.
            string key2 = key.Substring(0, 29) + key.Substring(32);
            return key2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetTrueSubKey(int num)
        {
            // Example: num 8090 gives 8090 % 8080 = 10, minus 4 = 6, and "6" replaces the
            // character at index 27; nn's digit count varies, so the result's length varies too.
            int nn = num % 8080 - 4;
            string keyNum = ("121R5892M9754028167848s98317456".Substring(0, 27) + nn + "121R5892M9754028167848s98317456".Substring(28));
            return keyNum;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ITopClient GetClient(int count = 1)
        {
            // Counting happens on each client hand-out; AddCountOnly adds to the same counter when
            // no client is needed.
            _callCount += count;
            return _client;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddCountOnly(int count = 1)
        {
            _callCount += count;
        }

        public const string ZskfKey = "YOUR_APP_KEY";   // #若是直接调用别名接口的APPKEY，不走转发
        private long _callCount;    // count of call
        private ITopClient _client;
        public const string TopServerUrl = "https://www.relay-gateway.example:30005/router/rest";  //#正式环境入口


    }
}
