/*
 * Client-side wrappers that pack a command name and its arguments into a string array and send it
 * through the TransferData helper under the CMD API name. Each reads the answer from the first
 * ServerToClientCommandEntity: Value carries a flag, text or number, and Tag carries an object
 * such as a URL, a lock state or a string list. Results come back in several styles: nullable
 * values that are null on failure, error strings that are null on success, thrown exceptions, or
 * failures that are logged and swallowed. TopCallV2 sends whatever MyStringConverter.CommuId holds
 * at call time, and in this class that value is set only by a successful ReportClientStart.
 */
using System;
using System.Runtime.CompilerServices;
using ErenLib;
using ErenLib.Extensions;
using EaseTalk.Common;
using EaseTalk.TopApi;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Api;
using EaseTalk.Net.Core;
using Newtonsoft.Json;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.ShortcutLockShare;
using System.Collections.Concurrent;

namespace EaseTalk.Net.Api
{
    class DownCommandApi
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test()
        {
        }

        #region CpAssistV2

        /*
         *  isOpen: true for open cp assist mode，false for close cp assist mode，null for error
         *  returns null on success, otherwise the error string
         */
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetCpAssistMode(string account, out bool? isOpen, out string note, string complianceNote)
        {
            // Outputs start as null so every failure path leaves isOpen and note null; callers
            // tell success from failure only by the returned string.
            string error = null;
            isOpen = null;
            note = null;
            // The payload repeats the CMD name as its first element, then the command name, the
            // account and the compliance note.
            var ds = TransferData(new string[]
                {
                    ApiNameEnum.CMD.ToString(),
                    CmdNameEnum.XCheckCpMode.ToString(),
                    account,
                    complianceNote
                }
                , true);
            if (ds.IsOk())
            {
                // Convert.ToBoolean accepts only "true"/"false" in any case and throws
                // FormatException otherwise; nothing here catches it, so a malformed reply reaches
                // the caller.
                isOpen = Convert.ToBoolean(ds.Data[0].Value);
                note = ds.Data[0].Tag as string;
            }
            else
            {
                // A failed reply without its own error text still yields a non-null result, so a
                // null return means the reply was OK.
                error = ds.Error ?? "error";
            }
            return error;
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ServerLockState GetServerLockState(string tbAccount)
        {
            ServerLockState ret = null;
            var ds = TransferData(new string[]
            {
                ApiNameEnum.CMD.ToString(),
                CmdNameEnum.XGetShortcutLock.ToString(),
                tbAccount
            }, true);

            // Unlike most methods here, both failure cases throw instead of returning null, so a
            // value that is returned is never null.
            if (ds.IsOk())
            {
                // The as-cast turns a Tag of any other type into null, which is reported the same
                // way as a bad reply.
                ret = ds.Data[0].Tag as ServerLockState;
                if (ret == null)
                {
                    throw new Exception("[网络错误]服务器快捷咨询锁定信息( " + tbAccount + " )-返回值遇到问题");
                }
            }
            else
            {
                throw new Exception("[网络错误]服务器快捷咨询锁定信息( " + tbAccount + " )" + ds.Error);
            }
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string TopCallV2(string p,string sellerMain, string subs)
        {
            string ret = null;
            // Any exception, from TransferData or from RememberRootId, is logged and turns into a
            // null result.
            try
            {
                // The first element is the RobotProxy API name, but the request still goes out
                // under CMD through the helper; CommuId is the value set by a successful
                // ReportClientStart.
                var ds = TransferData(
                            new string[] 
                            { 
                                ApiNameEnum.RobotProxy.ToString(),
                                p,
                                MyStringConverter.CommuId,sellerMain,subs}, true);
                if (ds.IsOk())
                {
                    ret = ds.Data[0].Value;
                    // When the server also returns a root id, it is cached for the main seller; a
                    // Tag that is not a string reaches RememberRootId as null.
                    if (ds.Data[0].Tag != null)
                    {
                        string rootId = ds.Data[0].Tag as string;
                        TopKeyManager.RememberRootId(sellerMain, rootId);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return ret;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool? IsBigSmallRegular(string nick)
        {
            bool? ret = null;

            // Only the main part of the nick is sent; if that part is null or empty, no request is
            // made and null is returned without logging.
            nick = TbNickHelper.GetMainPart(nick);

            if (!string.IsNullOrEmpty(nick))
            {
                // Here the command name is the first array element, with no leading CMD name, and
                // nothing catches an exception from the transfer.
                var ds = TransferData(new string[]
                {
                    CmdNameEnum.XIsRegularBig.ToString(),
                    nick
                }, true);

                if (ds.IsOk())
                {
                    ret = Convert.ToBoolean(ds.Data[0].Value);
                }

                // After a failed reply the log shows an empty value after the nick, because ret is
                // still null.
                Log.Info($"{nick}大小帐号情况{ret}");
            }

            return ret;
        }
        /*
         *  true for permit to down the file,null for error
         */
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool? IsPermitDownFile(string fn)
        {
            bool? ret = null;
            try
            {
                // A null file name is sent as an empty string, so the array holds no null element.
                var ds = TransferData(new string[]
                {
                    CmdNameEnum.XIsPermitDown.ToString(),
                    fn??""
                }, true);
                if (ds.IsOk())
                {
                    ret = Convert.ToBoolean(ds.Data[0].Value);
                }
                // Logged only when TransferData returns; an exception skips this line and goes to
                // the catch.
                Log.Info($"客户端请求下载文件'{fn}'服务器返回'{ret}'");
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return ret;
        }

        /*
         *  ret:
         *   1.null for error
         *   2.working ip of the client
         */
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetClientInternetIp(string seller = null, int maxtry = 3)
        {
            string ret = null;
            // Each pass sends one request. With the default maxtry of 3 and three non-OK replies,
            // the method makes three calls, sleeps about 3 s in total and returns null; a maxtry
            // of 0 or less sends nothing.
            for (int i = 0; i < maxtry; i++)
            {
                try
                {
                    // With no seller the array holds only the command name; otherwise the seller
                    // follows it.
                    var ds = string.IsNullOrEmpty(seller) ?
                        TransferData(new string[] { CmdNameEnum.XGetClientIp.ToString() }, true) :
                        TransferData(new string[] { CmdNameEnum.XGetClientIp.ToString(), seller }, true);
                    if (ds.IsOk())
                    {
                        ret = ds.Data[0].Value;
                        break;
                    }
                    // The pause follows only a non-OK reply; an exception jumps past it, so
                    // retries after exceptions run back to back.
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
            return ret;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMisc()
        {
            string ret = null;
            try
            {
                // The sequence from GetLatest5SecDetectedNicksNotNull is flattened with xToString
                // and sent together with Params.InstanceGuid.
                var seq = EaseTalk.Common.QnHelper.Detected.GetLatest5SecDetectedNicksNotNull();
                string seqStr = seq.xToString();
                var ds = TransferData(new string[] { CmdNameEnum.XMisc.ToString(), seqStr, Params.InstanceGuid }, true);
                if (ds.IsOk())
                {
                    ret = ds.Data[0].Value;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return ret;
        }

        /// <summary>
        /// 获取全自动爱编辑的下载地址,某些动作需要该下载地址
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetAlieditDownUrl()
        {
            string ret = null;
            try
            {
                var ds = TransferData(new string[] { CmdNameEnum.XGetAlieditDownUrl.ToString() }, true);
                // Value acts as a flag compared case-insensitively with "true", and the URL comes
                // from Tag; a null Value throws inside the try and ends as a logged null result.
                if (ds.IsOk() && ds.Data[0].Value.ToLower() == "true")
                {
                    ret = ds.Data[0].Tag as string;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return ret;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsImageExistOnServer(string partFn, string kind)
        {
            // false covers a missing image as well as any failed or thrown request, so callers
            // cannot tell them apart.
            bool ret = false;
            try
            {
                var ds = TransferData(new string[] { CmdNameEnum.XIsImageExist.ToString(), partFn, kind }, true);
                if (ds.IsOk())
                {
                    if (ds.Data[0].Value.ToLower() == "true")
                    {
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return ret;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetOcrDownUrl()
        {
            string ret = null;
            try
            {
                var ds = TransferData(new string[] { CmdNameEnum.XGetOcrDownUrl.ToString() }, true);
                // Same flag-and-Tag reading as GetAlieditDownUrl: any other flag value, or a Tag
                // that is not a string, gives null.
                if (ds.IsOk() && ds.Data[0].Value.ToLower() == "true")
                {
                    ret = ds.Data[0].Tag as string;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return ret;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetWordDictDownUrl()
        {
            string ret = null;
            try
            {
                var ds = TransferData(new string[] { CmdNameEnum.XGetWordDictDownUrl.ToString() }, true);
                // Same flag-and-Tag reading as the other download-URL getters, with exceptions
                // logged and turned into null.
                if (ds.IsOk() && ds.Data[0].Value.ToLower() == "true")
                {
                    ret = ds.Data[0].Tag as string;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return ret;
        }

        /// <summary>
        /// 各客户端启动时向服务器报告,口令握手验证
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ReportClientStart(out long timestamp)
        {
            var ret = false;
            timestamp = -1;
            try
            {
                byte[] key, iv;
                // GenCsIv returns the key and gives the IV through its out parameter; neither is
                // installed until the server accepts them below.
                key = MyStringConverter.GenCsIv(out iv);

                // The entity carries this instance's id, a newly generated communication guid, and
                // the key and IV that are installed after a successful reply.
                ClientStartUploadEntity ent = new ClientStartUploadEntity()
                {
                    ClientId = Params.InstanceGuid,
                    CommuGuid = StringEx.xGenGuidB64Str(),
                    Key = key,
                    IV = iv
                };

                // Serialized without type names and then RSA-encrypted, so the key material is
                // sent only inside the encrypted string in the payload's second element.
                string json = Util.SerializeNoTypeName(ent);
                string str = MyStringConverter.RsaEncrypt(json);
                string[] ss = { CmdNameEnum.XClientStart.ToString(), str };
                // This is the only call in the class that passes false for isJsonOnFlag.
                var ds = TransferData(ss, false);

                if (ds.IsOk())
                {
                    ret = true;
                    // Value is parsed as a 64-bit timestamp. On failure timestamp stays -1, and
                    // the earlier key, IV and CommuId stay as they were, because they are assigned
                    // only after this point.
                    timestamp = Convert.ToInt64(ds.Data[0].Value);

                    //正常走到这里：启动阶段，服务器确认身份，并建立起MyStringConvert加密环境
                    MyStringConverter.CsIv = iv;
                    MyStringConverter.CsKey = key;
                    // CommuId is the value TopCallV2 later sends with each proxied call.
                    MyStringConverter.CommuId = ent.CommuGuid;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return ret;
        }
        #region helper
        /// <summary>
        /// Every request from this class goes through here under ApiNameEnum.CMD, whatever the
        /// array's first element is; 5000 and 1 are fixed for all of them, and only
        /// ReportClientStart overrides the default true flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DownloadEntity<ServerToClientCommandEntity[]> TransferData(string[] objToTransfer, bool isJsonOnFlag = true)
        {
            return NetApiCaller.TransferData<string[], ServerToClientCommandEntity[]> //默认是CMD
                (
                ApiNameEnum.CMD,
                objToTransfer,
                5000,
                1,
                isJsonOnFlag
                );
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string[] GetUserRootKeywords(string userTbNick, out string error)
        {
            // On success error stays null, yet the result is still null if Tag is not a string
            // array; on failure the result is null and error holds the server text or "error".
            error = null;
            string[] s = null;
            var resp = TransferData(new string[]
            {
                ApiNameEnum.CMD.ToString(),
                CmdNameEnum.XGetUserRootKeywords.ToString(),
                userTbNick
            });
            if (resp.IsOk())
            {
                s = resp.Data[0].Tag as string[];
            }
            else
            {
                error = resp.Error ?? "error";
            }
            return s;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RemoveSensitiveWord(string user,string word)
        {
            // The response is discarded, and because there is no try block, an exception from
            // TransferData reaches the caller.
            var resp = TransferData(new string[]
            {
                ApiNameEnum.CMD.ToString(),
                CmdNameEnum.RemoveSensitiveWord.ToString(),
                user,
                word
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string AddSensitiveWord(string word)
        {
            string error = null;
            var resp = TransferData(new string[]
            {
                ApiNameEnum.CMD.ToString(),
                CmdNameEnum.AddSensitiveWord.ToString(),
                word
            });
            // On success the result is whatever the server put in Value, so even a successful call
            // may return text; on failure it is the error text or "error".
            if (resp.IsOk())
            {
                error = resp.Data[0].Value;
            }
            else
            {
                error = resp.Error ?? "error";
            }
            return error;
        }

        #endregion

        #region ShortcutLock

        /// <summary>
        /// Prefix of the command text that tells the clients of a shop to download a locked
        /// shortcut pack: prefix + seller + PartFnHelper.CSTSEP + part file name.
        /// </summary>
        public const string CST_CMD_NAME_DownShortcutForLock = "DownShortcutForLock:";

        /*
         *  returns null on success, otherwise the error string
         *  needBackup: the server held a locked pack (partFn) that the client should restore
         */
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string TurnUnLock(string seller, out bool? needBackup, out string partFn, string sellerPubMain)
        {
            // needBackup comes from Value through Convert.ToBoolean, which throws uncaught on text
            // other than true/false; partFn is null when Tag is not a string.
            string error = null;
            needBackup = null;
            partFn = null;
            var ds = TransferData(new string[]
            {
                ApiNameEnum.CMD.ToString(),
                CmdNameEnum.XTurnUnLock.ToString(),
                seller,
                sellerPubMain
            });
            if (ds.IsOk())
            {
                needBackup = Convert.ToBoolean(ds.Data[0].Value);
                partFn = ds.Data[0].Tag as string;
            }
            else
            {
                error = ds.Error ?? "error";
            }
            return error;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string[] GetAllShortcutBackups(string sellerPubMain, out string error)
        {
            // Same contract as GetUserRootKeywords: a null result with a null error means the
            // reply was OK but Tag was not a string array.
            error = null;
            string[] s = null;
            var resp = TransferData(new string[]
            {
                ApiNameEnum.CMD.ToString(),
                CmdNameEnum.XGetAllShortcutBackups.ToString(),
                sellerPubMain
            });
            if (resp.IsOk())
            {
                s = resp.Data[0].Tag as string[];
            }
            else
            {
                error = resp.Error ?? "error";
            }
            return s;
        }

        /// <summary>
        /// Hands a command text to the server for the other clients of the shop; failures are only
        /// logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SendToClientSafe(string sellerPubMain, string text)
        {
            try
            {
                var resp = TransferData(new string[]
                {
                    ApiNameEnum.CMD.ToString(),
                    CmdNameEnum.XSendToClient.ToString(),
                    sellerPubMain,
                    text
                });
                // An OK reply carries nothing the caller needs, so only the failure case is
                // examined.
                if (!resp.IsOk())
                {
                    Log.Error("SendToClientSafe: " + resp.Error);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// The shop's lock/unlock history as text; null on failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetShortcutLockLog(string sellerPubMain)
        {
            string ret = null;
            try
            {
                var resp = TransferData(new string[]
                {
                    ApiNameEnum.CMD.ToString(),
                    CmdNameEnum.XGetShortcutLockLog.ToString(),
                    sellerPubMain
                });
                if (resp.IsOk())
                {
                    // The history text comes from Value; an exception is logged and also yields
                    // null.
                    ret = resp.Data[0].Value;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return ret;
        }

        /*
         *  true if the server holds the shop's ssk, null for error
         */
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool? GET_SSK_Exists(string mainNick)
        {
            bool? ret = null;
            try
            {
                var resp = TransferData(new string[]
                {
                    ApiNameEnum.CMD.ToString(),
                    CmdNameEnum.XSskExists.ToString(),
                    mainNick
                });
                if (resp.IsOk())
                {
                    // A Value other than true/false throws FormatException here, and the catch
                    // turns it into a logged null.
                    ret = Convert.ToBoolean(resp.Data[0].Value);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return ret;
        }

        #endregion
    }
}
