/*
 * Keeps one cached TopKey per seller, built from that seller's locally stored session key, and
 * shows prompts when the key is missing, expired or not authorized. TopApiHelper.CallIfHasSsk
 * reduces the nick to its main part and gets the key from TopKeyManager.GetTopKey, which reads
 * settings, creates and caches the key, or shows a prompt. It then runs the request with retries
 * and hands failures to AnalyzeTopCallError. Marking a SessionKey invalid evicts the cached key
 * and opens a prompt whose button leads to the key-input wizard. State lives in static concurrent
 * dictionaries keyed by seller main nick or by key text, and TopCoder uses the same invalidation
 * path when decryption reports a bad session key.
 */
using EaseTalk.Common;
using ErenLib.Extensions;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using Top.Api;
using Top.Api.Response;

namespace EaseTalk.TopApi
{
    /// <summary>
    /// Builds the prompt texts for key problems and sends each one through TipKeyError, where
    /// accepting the dialog opens the key-input wizard for the same seller.
    /// </summary>
    public static class KeyErrorTiper
    {
        #region 常规错误提示

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TipNoLocalSsk(string sellerMain)
        {
            // An empty seller name shows no prompt at all.
            if (string.IsNullOrEmpty(sellerMain)) return;
            string b = "【" + sellerMain + @"】对应的授权码（SessionKey）";
            TipKeyError(sellerMain, b, "如何插入授权码？");
        }

        /// <summary>
        /// 已知本地加密授权码，但授权码可能过期，检测到授权码无效
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TipForInvalidSskDetected(string sellerMain, bool alwaysShowFailTip)
        {
            if (string.IsNullOrEmpty(sellerMain)) return;
            string b = "【" + sellerMain + @"】的授权码（SessionKey）已过期";
            // With alwaysShowFailTip set the label is null, so TipKeyError shows the OK-style
            // dialog instead of the one with the "前往更新" button.
            TipKeyError(sellerMain, b, alwaysShowFailTip ? null : "前往更新");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void TipKeyError(string a, string b, string c, Action<bool> d = null)
        {
            // The seller and the callback are captured together, so whichever dialog closes later
            // passes the same values to the wizard.
            var v = new
            {
                mainNick = a,
                callback = d
            };

            // A non-empty label selects the two-button MsgBox.Show form with that label and
            // "暂不处理"; a null or empty label selects MsgBox.ShowOk.
            if (!string.IsNullOrEmpty(c))
            {
                MsgBox.Show(b, "安全提示", c, (d1, d2) =>
                {
                    // The wizard opens only when both flags reported by the dialog are true.
                    if (d1 && d2)
                    {
                        TopKeyManager.ShowSskInputWizard(v.mainNick, v.callback);
                    }
                }, null, "暂不处理");
            }
            else
            {
                MsgBox.ShowOk(b, (result) =>
                {
                    if (result)
                    {
                        TopKeyManager.ShowSskInputWizard(v.mainNick, v.callback);
                    }
                }, "安全提示", null, "暂不处理");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TipNotAuthorized(string a)
        {
            // Unlike the other tips, the name is not checked for empty, so this prompt always
            // shows.
            string b = string.Format("您未授权【{0}】使用EaseTalk源码的能力。点此进入授权程序。", a);
            TipKeyError(a, b, null, null);
        }
        #endregion
    }


    /// <summary>
    /// Holds process-wide per-seller key state in concurrent dictionaries that all public methods
    /// read and write.
    /// </summary>
    public static class TopKeyManager
    {
        /// <summary>
        /// A null value is cached as well, so later GetTopKey calls return null without re-reading
        /// settings or prompting again until SetKey replaces the entry.
        /// </summary>
        private static ConcurrentDictionary<string, TopKey> _keyDict;
        /// <summary>
        /// Maps key text to the seller it was created for; only CreateTopKey's callback fills it,
        /// and the first mapping for a text is kept.
        /// </summary>
        private static ConcurrentDictionary<string, string> _sskSellerMainDict;
        /// <summary>
        /// Holds the last verification or successful call per seller; VerifySskIfDue compares
        /// against it to check at most about once a minute.
        /// </summary>
        private static ConcurrentDictionary<string, DateTime> _latestVerifySskTimeDict;
        /// <summary>
        /// Used as a set so that only the first successful call per seller is logged; RemoveKey
        /// clears the mark.
        /// </summary>
        private static ConcurrentDictionary<string, bool> _loggedCallOkSet;
        private static ConcurrentDictionary<string, string> _rootIdDict = new ConcurrentDictionary<string, string>();
        private static ConcurrentDictionary<string, DateTime> _goodsSearchTimeDict = new ConcurrentDictionary<string, DateTime>();


        static TopKeyManager()
        {
            _keyDict = new ConcurrentDictionary<string, TopKey>();
            _sskSellerMainDict = new ConcurrentDictionary<string, string>();
            _latestVerifySskTimeDict = new ConcurrentDictionary<string, DateTime>();
            _loggedCallOkSet = new ConcurrentDictionary<string, bool>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SskExists(string a)
        {
            // Because GetTopKey can prompt, asking whether a key exists may itself show a dialog
            // when no key is stored.
            return GetTopKey(a) != null;
        }

        /// <summary>
        /// 获取TopKey,
        /// 如果之前没有创建过，则检查SSK有效性，为无效则尝试提示去获取有效SSK，为有效则根据SSK解析淘宝昵称并创建TopKey
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TopKey GetTopKey(string a)
        {
            TopKey a1 = null;
            // A cached null also counts as a hit, so only a seller with no entry at all reaches
            // the lookup below.
            if (!_keyDict.TryGetValue(a, out a1))
            {
                string c = Params.Top.GetSsk(a);
                if (!String.IsNullOrEmpty(c))
                {
                    a1 = CreateTopKey(a, c);
                }
                else
                {
                    KeyErrorTiper.TipNoLocalSsk(a);
                }
                // The outcome is cached even when it is null, so a seller without a stored key is
                // prompted once rather than on every call.
                _keyDict[a] = a1;
            }
            return a1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CheckKeyWithAlert(string a)
        {
            CheckKey(a, true);
        }

        /// <summary>
        /// 能否安全授权
        /// </summary>
        /// <param name="a">淘宝昵称</param>
        /// <param name="b">授权不成功时，是否进行提示</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckKey(string a, bool b = false)
        {
            // In test mode every seller counts as authorized and nothing is looked up.
            if (Params.IsTest) return true;

            // Reducing the nick to its main part makes sub-accounts share the main account's cache
            // entry, just as CallIfHasSsk does.
            a = EaseTalkClientServerShare.TbNickHelper.GetMainPart(a);
            TopKey a1 = GetTopKey(a);
            // A key that exists but is marked invalid also counts as unauthorized.
            bool a2 = a1 != null && !a1.IsSskInvalid;
            // With the default b = false this method shows no prompt of its own; GetTopKey can
            // still prompt on its own.
            if (!a2 & b) KeyErrorTiper.TipNotAuthorized(a);
            return a2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetSellerMainFromSsk(string ssk)
        {
            string a = "";
            try
            {
                // ConcurrentDictionary throws on a null key, so null becomes empty before the
                // lookup.
                ssk = ssk ?? "";
                // An unknown or null key maps to an empty seller name, and no entry is stored.
                if (!_sskSellerMainDict.TryGetValue(ssk, out a))
                {
                    a = "";
                }
            }
            catch (Exception a2)
            {
                ErenLib.Log.Exception(a2, "从SSK反编译主账号淘宝昵称", "TopKeyManager.cs", 82);
            }
            return a;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TopKey CreateTopKey(string a, string b)
        {
            // The callback records which seller this key text belongs to, so GetSellerMainFromSsk
            // can answer later; an existing mapping is not overwritten.
            return TopKey.CreateIfValid(a, b, () =>
            {
                if (!_sskSellerMainDict.ContainsKey(b))
                {
                    _sskSellerMainDict[b] = a;
                }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowSskInputWizard(string a, Action<bool> b = null)
        {
            WndKeyInputWizard.SafeShowInNeed(a, b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetKey(string a, string b)
        {
            // The text is saved first, and then the cache entry is rebuilt, replacing any cached
            // null or old key.
            Params.Top.SetSsk(a, b);
            _keyDict[a] = CreateTopKey(a, b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetKey(string a, TopKey b)
        {
            // This overload caches the given object as is, without going through CreateTopKey, so
            // no key-text-to-seller mapping is added here.
            Params.Top.SetSsk(a, b.Ssk.Text);
            _keyDict[a] = b;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AnalyzeTopCallError(TopKey k, TopResponse rsp, string api, [CallerMemberName] string caller = "")
        {
            // An SP internal error marks the key invalid, which evicts it and prompts. Other
            // errors, except forced-contact failures, lead to a throttled verification.
            if (TopKey.IsSpInternalError(rsp))
            {
                // Passing false lets the prompt offer the "前往更新" button.
                k.Ssk.SetStatus(SskStatusEnum.Invalid, k.SellerMain, false);
            }
            else
            {
                if (!TopKey.IsForceContactSpFailedError(rsp))
                {
                    VerifySskIfDue(k);
                }
            }

            string a = "🔑【{0}】的【{1}】调用发生错误\n反映：{2}\n{3}";
            // With no response the message says "超时"; with a response that has no body it says
            // "请求错误".
            string b = string.Format(a, caller ?? "", k?.SellerMain ?? "", rsp?.Body ?? (rsp == null ? "超时" : "请求错误"), api ?? "");
            ErenLib.Log.Error(b, "客服请求失败", "TopKeyManager.cs", 191);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemoveKey(string a, bool b)
        {
            if (!String.IsNullOrEmpty(a))
            {
                // Writing null instead of removing the entry makes GetTopKey return null straight
                // from the cache, without prompting, until SetKey stores a new key.
                _keyDict[a] = null;
                // b decides whether the stored key text is also cleared from settings.
                if (b) Params.Top.SetSsk(a, "");

                // Clearing the mark lets the first success after a new key be logged again.
                if (_loggedCallOkSet.ContainsKey(a)) ErenLib.Extensions.ListEx.xTryRemove<string, bool>(_loggedCallOkSet, a);
            }
        }

        /// <summary>
        /// 异步地验证SSK，并且有限制不会累赘的验证
        /// 另外还可以更新本地的角色
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void VerifySskIfDue(TopKey a)
        {
            // Runs only for a key not already invalid, and only when more than one minute has
            // passed; an unknown seller falls back to DateTime.MinValue, so the first check runs.
            // For example, if the last success was at 10:00:30, an error at 10:01:00 (0.5 min
            // later) is skipped, while one at 10:01:40 (about 1.17 min later) triggers a test.
            if (a?.IsSskInvalid == false && (DateTime.Now - _latestVerifySskTimeDict.xTryGetValue<string, DateTime>(a.SellerMain, DateTime.MinValue)).TotalMinutes > 1)
            {
                a.TestSskAndSave(false);
                _latestVerifySskTimeDict[a.SellerMain] = DateTime.Now;
            }
        }

        /// <summary>
        /// Remembers the root id that the own server hands out with a seller's robot proxy answer.
        /// </summary>
        public static void RememberRootId(string sellerMain, string rootId)
        {
            _rootIdDict[sellerMain] = rootId;
        }

        /// <summary>
        /// Stamps the time of a seller's goods search by keyword.
        /// </summary>
        public static void AddRequestKeyGoodsSearchProhibitTime(string mainNick)
        {
            _goodsSearchTimeDict[mainNick] = DateTime.Now;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnCallSucceeded(TopKey a)
        {
            if (!String.IsNullOrEmpty(a?.SellerMain))
            {
                // A success also counts as a fresh verification, which delays the next
                // VerifySskIfDue test.
                _latestVerifySskTimeDict[a.SellerMain] = DateTime.Now;
                if (!_loggedCallOkSet.ContainsKey(a.SellerMain))
                {
                    _loggedCallOkSet[a.SellerMain] = true;
                    ErenLib.Log.Info(a.SellerMain + " 已成功调用相应支持函数");
                }
            }
        }
    }

    class TopApiHelper
    {
        /// <summary>
        /// maxTryOnCallLimit 默认设为3，因为经常出现淘宝API调用请求失败返回空的问题
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TRsp CallIfHasSsk<TRsp>(string mainNick, BaseTopRequest<TRsp> req, bool checkOnErr = true, int maxTryOnCallLimit = 3, [CallerMemberName] string caller = "") where TRsp : TopResponse
        {
            TRsp a = default(TRsp);
            TopKey a1 = null;
            string a2 = "";
            try
            {
                // The API name is used only in error logs; if it cannot be read it stays empty and
                // the call still goes ahead.
                a2 = req.GetApiName();
            }
            catch (Exception a3)
            {
                ErenLib.Log.Exception(a3, "CallIfHasSsk", "TopApi.cs", 45);
            }

            try
            {
                mainNick = EaseTalkClientServerShare.TbNickHelper.GetMainPart(mainNick);
                // A null key, whether never stored or cached as null after removal, skips the call
                // and the default null is returned.
                a1 = TopKeyManager.GetTopKey(mainNick);
                if (a1 != null)
                {
                    ITopClient topClient = a1.GetClient();

                    //提高调用家族API成功率的核心举措，这个必须设为一小段时间
                    for (int i = 0; i < maxTryOnCallLimit; i++)
                    {
                        // Only error responses that are neither forced-contact failures nor SP
                        // internal errors are retried, with a 500 ms sleep after each one. With
                        // the default of 3 and three such errors, that is three calls and 1.5 s of
                        // sleep. With a limit of 0 nothing runs and a stays null.
                        a = topClient.Execute(req, a1.Ssk.Text);
                        // A null response stops the loop at once, just like a success does.
                        if (a == null || a.IsError == false)
                            break;

                        if (TopKey.IsForceContactSpFailedError(a))
                        {
                            ErenLib.Log.Info("问题API: IsForceContactSpFailedError\r\n" + a.Body);
                            break;
                        }
                        if (TopKey.IsSpInternalError(a))
                        {
                            ErenLib.Log.Info("问题API: IsSpInternalError\r\n" + a.Body);
                            break;
                        }
                        Thread.Sleep(500);
                    }
                    // The logged caller is always the literal "CallIfHasSsk", not the caller
                    // parameter.
                    if (checkOnErr && (a == null || a.IsError == true))
                    {
                        TopKeyManager.AnalyzeTopCallError(a1, a, a2, "CallIfHasSsk");
                    }

                    if (a?.IsError == false)
                    {
                        TopKeyManager.OnCallSucceeded(a1);
                    }
                }
            }
            catch (Exception a3)
            {
                ErenLib.Log.Error("CallIfHasSsk 异常: " + a3.Message, "CallIfHasSsk", "TopApi.cs", 102);
                if (checkOnErr)
                {
                    // An exception from GetTopKey or Execute is analyzed the same way, using
                    // whatever response the last finished try left in a.
                    TopKeyManager.AnalyzeTopCallError(a1, a, a2, "CallIfHasSsk");
                }
            }
            return a;
        }
    }


    /// <summary>
    /// Decrypts encrypted fields through a SecurityClient bound to one key's client and session
    /// key.
    /// </summary>
    public class TopCoder
    {
        private Top.Api.Security.SecurityClient _securityClient;

        private TopKey _key;

        public enum EncType
        {
            unknown,
            phone,
            simple,
            search
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TopCoder(TopKey a)
        {
            _key = a;
            // The second argument is LocalParams.RandomNumber, which is decrypted on first use.
            _securityClient = new Top.Api.Security.SecurityClient((a.GetClient() as Top.Api.DefaultTopClient), LocalParams.RandomNumber);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string DecryptNick(string a)
        {
            return DecryptInner(a, "Nick");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string DecryptPhone(string a)
        {
            return DecryptInner(a, "Phone");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string DecryptOriginal(string a)
        {
            return DecryptInner(a, "ORIGINAL");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string DecryptInner(string input, string type)
        {
            var r = input;
            try
            {
                // An empty session key or empty input returns the input unchanged, without calling
                // the client.
                if (!String.IsNullOrEmpty(_key.Ssk.Text) && !String.IsNullOrEmpty(input))
                    r = _securityClient.Decrypt(input, type, _key.Ssk.Text);
            }
            catch (Top.Api.Security.SecretException a)
            {
                // Only an invalid-session failure marks the key invalid; any other secret error is
                // swallowed.
                if (Top.Api.Security.ErrorUtil.IsInvalidSessionkey(a))
                {
                    ErenLib.Log.Error(string.Format("淘宝解码用户名和手机号时，检测到【{0}】授权码（Session Key）无效", _key.SellerMain), "解密淘宝号信", "TopApi.cs", 109);
                    // This evicts the cached key and shows the update prompt through
                    // SessionKey.SetStatus.
                    _key.Ssk.SetStatus(SskStatusEnum.Invalid, _key.SellerMain, false);
                }
            }
            catch (Exception a2)
            {
                ErenLib.Log.Exception(a2, "解密淘宝号信", "TopApi.cs", 115);
            }
            // Every failure returns the original input, so the return value alone does not show
            // whether decryption happened.
            return r;
        }
    }

    /// <summary>
    /// Decrypts a constant once on first read and keeps the first element of the result.
    /// </summary>
    class LocalParams
    {
        private const string _randNumEnc = "ENCRYPTED_RANDOM_NUMBER_PLACEHOLDER";
        private static string _randNum;

        public static string RandomNumber
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // There is no lock, so concurrent first reads may each decrypt the same constant
                // before one result is kept.
                if (_randNum == null)
                {
                    _randNum = ErenLib.Cypto.Crypto.Decrypt(_randNumEnc)[0];
                }
                return _randNum;
            }
        }
    }

    /// <summary>
    /// 状态分三种，有效，无效和未知
    /// </summary>
    public class SessionKey
    {
        /// <summary>
        /// The text never changes; a different key means a new SessionKey.
        /// </summary>
        public readonly string Text;

        /// <summary>
        /// Starts as Unknown and changes only through SetStatus.
        /// </summary>
        public SskStatusEnum Status { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetStatus(SskStatusEnum a, string b, bool c)
        {
            Status = a;
            // Only Invalid has side effects; other statuses are just stored. Each call with
            // Invalid evicts the key again and prompts again.
            if (a == SskStatusEnum.Invalid)
            {
                ErenLib.Log.Info(b + ": 检测到TopKey失效，将RemoveTopKey");
                // Passing false keeps the stored key text in settings and only evicts the cached
                // key.
                TopKeyManager.RemoveKey(b, false);
                KeyErrorTiper.TipForInvalidSskDetected(b, c);
            }
        }

        public SessionKey(string a)
        {
            Text = a;
            Status = SskStatusEnum.Unknown;
        }
    }
}
