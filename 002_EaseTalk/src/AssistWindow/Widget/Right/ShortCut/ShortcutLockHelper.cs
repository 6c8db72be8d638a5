/*
 * Keeps a per-shop lock flag for shortcut libraries, synchronised with a server and mirrored into
 * the lock checkbox of the CtlShortcut panels. Shops are keyed by the value
 * AccountHelper.GetSellerPubMain returns. TurnLock uploads a hashed backup of the local shortcuts
 * and marks the shop locked, while TurnUnLock asks the server to unlock it. IsShopLocked answers
 * from _shopLockStateDict and asks the server again when the entry is missing, or when an unlocked
 * entry's last sync is more than 5 seconds old. When the server reports a lock, local shortcuts
 * are compared by MD5 with the locked copy named in the server's part file name and replaced when
 * they differ; ShowHistories lists server backups newest first and imports the chosen one locally
 * and on the client.
 */
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Wpf.Extensions;
using EaseTalk.Common.Account;
using EaseTalk.Common;
using EaseTalk.Net.Api;
using EaseTalk.Net.Core;
using EaseTalk.Net.FileTransfer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.ShortcutLockShare;
using System.Runtime.CompilerServices;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    public static class ShortcutLockHelper
    {      
        /// <summary>
        /// Pairs a lock flag with the time it was last set. IsTimeout turns true once more than 5
        /// seconds have passed since UpdateLockState stamped UpdateTime with local time.
        /// </summary>
        private class LockStateItem
        {
            public string SellerPubMain;
            public bool IsLocked;
            public DateTime UpdateTime;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void UpdateLockState(bool isLocked)
            {
                IsLocked = isLocked;
                UpdateTime = DateTime.Now;
            }

            public bool IsTimeout
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return UpdateTime.xIsTimeElapseMoreThanSecond(5); }
            }
        }

        /// <summary>
        /// Cached lock flag per sellerPubMain, written only through UpdateState, so an entry
        /// changes only when the new value differs. A missing entry makes IsShopLocked query the
        /// server.
        /// </summary>
        private static ConcurrentDictionary<string, bool> _shopLockStateDict = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Time of the last sync attempt per sellerPubMain. It is set before the server call, so a
        /// failing call still waits 5 seconds before GetIsTimeout allows another.
        /// </summary>
        private static ConcurrentDictionary<string, DateTime> _lastSynTimeDict = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// 小QN微信上的Seller
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TurnLock(string seller)
        {
            bool ret = true;

            string sms = AccountHelper.GetSellerPubMain(seller);

            try
            {
                Log.Info("TurnLock-" + seller + " - sellerPubMain:" + sms);

                // A null or empty error from the upload means the backup reached the server; only
                // then is the cached state set to locked and the checkboxes ticked.
                string error = UploadShortcutForLock(seller, sms);

                if (string.IsNullOrEmpty(error))
                {
                    UpdateState(sms, true);
                }
                else
                {
                    // On failure the cached state is left as it was and the user sees the error
                    // text.
                    ret = false;

                    string msg = "远程锁定失败:" + error;

                    MsgBox.ShowError(msg);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "TurnLock");
            }
            finally
            {
            }

            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string UploadShortcutForLock(string seller, string sellerPubMain)
        {
            // Returns null on success, otherwise an error text, either from the uploader or from
            // an exception thrown by the backup, hash or upload steps.
            string error = null;


            try
            {
                int threeSmsCount;
                string plainfn;
                string backupDir;
                // Writes a fresh copy of the shop's shortcuts into a temporary backup directory.
                // plainfn is the file that gets hashed and uploaded, and threeSmsCount goes into
                // the part file name.
                ShortcutBackuper.BackupNewPubCopy(sellerPubMain, out threeSmsCount, out plainfn, out backupDir);

                var md5 = plainfn.CalcFileMD5(); 

                // The part file name carries seller, timestamp, count and MD5, so later syncs can
                // recover the MD5 with PartFnHelper.ParseMD5 and compare it with the local
                // shortcuts without downloading anything.
                string partfn = PartFnHelper.CreatePartFn(seller, ClientTimestamp.Now, threeSmsCount, md5);

                error = FileUploader.ZipAndUploadShortcutFile(seller, plainfn, partfn, true, sellerPubMain);

                try
                {
                    //删掉目录
                    string dirToDelete = Directory.GetParent(backupDir).ToString();

                    DirectoryEx.DeleteC(dirToDelete, true);
                }
                catch (Exception eDelTempDir)
                {
                    Log.Exception(eDelTempDir, "删除备份的临时目录");
                }

            }
            catch (Exception ex)
            {
                Log.Exception(ex, "删除备份的临时目录");
                error = ex.Message;
            }

            return error;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsShopLocked(string sellerMain)
        {
            bool ret = false;

            string sms = AccountHelper.GetSellerPubMain(sellerMain);

            // Callers must pass a seller whose pub main resolves to a main account; Util.Assert
            // checks this.
            Util.Assert(TbNickHelper.IsMainAccount(sms), "");

            // Syncs when nothing is cached or GetIsTimeout allows it. A cached locked value is not
            // refreshed here, because GetIsTimeout returns false for it.
            if (!_shopLockStateDict.ContainsKey(sms) || GetIsTimeout(sms))
            {
                SynLockState(sms);
            }

            if (_shopLockStateDict.ContainsKey(sms))
            {
                ret = _shopLockStateDict[sms];
            }
            else
            {
                // There is still no state after syncing, for example because the server call
                // threw, so the shop is treated as locked.
                Log.Error("IsShopLocked instance null;forcelock;sms:" + sms + ";force lock");
                ret = true;
            }

            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool GetIsTimeout(string sellerPubMain)
        {
            // Worked cases: a cached true gives false. A cached false with the last sync 3 seconds
            // ago gives false, and 6 seconds ago gives true. No recorded sync time gives true.
            bool isTrue = true;

            if (_shopLockStateDict.ContainsKey(sellerPubMain))
            {
                if (_shopLockStateDict[sellerPubMain])
                {
                    isTrue = false;
                }
            }

            if (isTrue)
            {
                if (_lastSynTimeDict.ContainsKey(sellerPubMain))
                {
                    isTrue = _lastSynTimeDict[sellerPubMain].xIsTimeElapseMoreThanSecond(5);
                }
            }

            return isTrue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SynLockState()
        {
            try
            {
                // Only shops seen in the last 5 seconds are synced, each distinct sellerPubMain
                // once even when several nicks map to it.
                var sellers = QnHelper.Detected.GetLatest5SecDetectedNicksNotNull();
                var sellerPubMains = sellers.Select(x => AccountHelper.GetSellerPubMain(x)).Distinct();
                foreach (var item in sellerPubMains)
                {
                    SynLockState(item);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SynLockState" + ex.Message, "SynLockState");
                Log.Exception(ex, "SynLockState");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SynLockState(string sellerPubMain)
        {
            try
            {
                // Stamped before the call, so GetIsTimeout throttles retries even when
                // DoSynLockState throws; exceptions are logged and do not reach IsShopLocked.
                _lastSynTimeDict[sellerPubMain] = DateTime.Now;

                DoSynLockState(sellerPubMain);
            }
            catch (Exception ex)
            {
                Log.Error("DoSynLockState" + ex.Message, "SynLockState");
                Log.Exception(ex, "SynLockState");
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DoSynLockState(string sellerPubMain)
        {
            var serverLockState = DownCommandApi.GetServerLockState(sellerPubMain);

            // Only a locked server state pulls the locked copy down, and the local shortcuts are
            // aligned before UpdateState changes the checkboxes.
            if(serverLockState.IsLocked)
            {
                Log.Info("DoSynLockState Locked");

                KeepLocalShortcutSameWithServerLastLocked(serverLockState.PartFn, sellerPubMain);
            }

            UpdateState(sellerPubMain, serverLockState.IsLocked);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void KeepLocalShortcutSameWithServerLastLocked(string servPartFn, string sellerPubMain)
        {

            // A blank part file name gives no MD5 to compare, so nothing is downloaded.
            if (!servPartFn.xIsNullOrEmptyOrSpace())
            {
                var md5InPartFn = PartFnHelper.ParseMD5(servPartFn);

                var md5Local = CalLocalShortcutMd5(sellerPubMain);

                // Downloads only when the MD5s differ and
                // Params.Shortcut.MD5CmpInLockO2OShortcutStaticStr does not accept the pair.
                if (md5InPartFn != md5Local && !Params.Shortcut.MD5CmpInLockO2OShortcutStaticStr(md5InPartFn, md5Local))
                {
                    Log.Info("KeepLocalShortcutSameWithServerLastLocked not same, down and import");

                    DoKeepLocalShortcutSameWithServerLastLocked(servPartFn, sellerPubMain);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DoKeepLocalShortcutSameWithServerLastLocked(string servPartFn, string sellerPubMain)
        {
            Log.Info("DoKeepLocalShortcutSameWithServerLastLocked-" + servPartFn + "-" + sellerPubMain);

            // Downloads and unzips the locked copy named by the part file name.
            // ImportShortcut_Replace then replaces the shortcuts of the seller mapped back from
            // sellerPubMain.
            string tmpZipFilePath = FileDownloader.DownloadAndUnzipLockedShortcutFile(sellerPubMain, servPartFn);

            Importer.ImportShortcut_Replace(tmpZipFilePath, AccountHelper.GetSeller(sellerPubMain));

            string md5inPatfn = PartFnHelper.ParseMD5(servPartFn);

            string md5local = CalLocalShortcutMd5(sellerPubMain);

            // After import the local MD5 can still differ from the one in the part file name; the
            // pair is then passed to Params.Shortcut.SetO2OShortcutPatchFnMD5Static.
            if(md5inPatfn != md5local)
            {
                Params.Shortcut.SetO2OShortcutPatchFnMD5Static(md5inPatfn, md5local);

                Log.Info("md5inPatfn:" + md5inPatfn + ";md5local:" + md5local);
            }

            Log.Info("DoKeepLocalShortcutSameWithServerLastLocked ok-" + servPartFn);

            // Controls are rebuilt on the UI thread so open panels show the imported shortcuts.
            ReInitAllCtlShortcut(sellerPubMain);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string CalLocalShortcutMd5(string sellerPubMain)
        {
            string seller = AccountHelper.GetSellerPubMain(sellerPubMain);

            int count;
            string fn;
            string backupDir;
            // Hashing needs a fresh backup file, so each call writes a temporary copy of the
            // shortcuts and then deletes its parent directory; every comparison pays this disk
            // work.
            ShortcutBackuper.BackupNewPubCopy(seller, out count, out fn, out backupDir);

            string md5 = fn.CalcFileMD5();

            string bir = Directory.GetParent(backupDir).ToString();
            DirectoryEx.DeleteC(bir, true);

            return md5;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateState(string sellerPubMain, bool isLocked)
        {
            // Skips writes that would not change the cached value, so the UI is touched only on a
            // real change or on the first value for a shop.
            if (UpdateStateCheck(sellerPubMain, isLocked))
            {
                _shopLockStateDict[sellerPubMain] = isLocked;

                UpdateLockState(sellerPubMain, isLocked);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateLockState(string sellerPubMain, bool isLocked)
        {
            // WPF controls must be changed on their dispatcher thread, and DispatcherEx.xInvoke
            // runs the update there.
            DispatcherEx.xInvoke(()=> { 

                var listCtlShortcut = GetCtlShortcutAll(sellerPubMain);

                foreach (var ctlShortcut in listCtlShortcut)
                {
                    // Ticks or clears cbLocked on each panel that belongs to the shop.
                    ctlShortcut.cbLocked.IsChecked = isLocked;
                }            
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReInitAllCtlShortcut(string sellerPubMain)
        {
            // Rebuilds only the panels whose desk seller maps to sellerPubMain.
            DispatcherEx.xInvoke(()=> {
            var listCtlShortcut = GetCtlShortcutAll(sellerPubMain);

            foreach (var ctlShortcut in listCtlShortcut)
            {
                ctlShortcut.ReInitControlEx();
            }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReInitAllCtlShortcut()
        {
            try
            {
                DispatcherEx.xInvoke(() => {
                    // Passing null selects the panels of every assist window.
                    var listCtlShortcut = GetCtlShortcutAll(null);

                    foreach (var ctlShortcut in listCtlShortcut)
                    {
                        ctlShortcut.ReInitControlEx();
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "ReInitAllCtlShortcut");
            }
        }

        /// <summary>
        /// 获得所有的最右边的快捷键CtlShortcut;
        /// sellerPubMain == null 表示获取该rn对应的assist的所有的CtlShortcut
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<CtlShortcut> GetCtlShortcutAll(string sellerPubMain = null)
        {
            List<CtlShortcut> listCtlShortcut = null;

            try
            {
                var assists = WndAssist.Assists;

                if (sellerPubMain != null)
                {
                    // Keeps an assist when its desk seller, mapped through
                    // AccountHelper.GetSellerPubMain, equals the given value.
                    assists = assists.Where(a => AccountHelper.GetSellerPubMain(a.Desk.Seller) == sellerPubMain).ToList();
                }

                // Assist windows without a shortcut panel are skipped.
                listCtlShortcut = assists.Select(a => a.ctlRightPanel.shortcut).Where(i => (i != null)).ToList();

                listCtlShortcut = listCtlShortcut ?? new List<CtlShortcut>();
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "GetCtlShortcutAll");
            }

            return listCtlShortcut;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool UpdateStateCheck(string sellerPubMain, bool isLocked)
        {
            bool ret = false;

            if (_shopLockStateDict.ContainsKey(sellerPubMain))
            {
                // True when the shop has no entry yet or the cached value differs from isLocked.
                ret = (_shopLockStateDict[sellerPubMain] != isLocked);
            }
            else
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// 小QN微信上的Seller
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool TurnUnLock(string seller)
        {
            bool ret = true;

            try
            {
                Log.Info("TurnUnLock" + seller);

                string sms = AccountHelper.GetSellerPubMain(seller);
    
                string error;

                bool? sNeedBackup;
                string partFn;

                // Through sNeedBackup and partFn the server reports whether a locked copy must be
                // restored; a null or empty error means the unlock succeeded.
                error = DownCommandApi.TurnUnLock(seller, out sNeedBackup, out partFn, sms);


                if (string.IsNullOrEmpty(error))
                {
                    // The unlocked state is cached and shown first, so a later failure while
                    // restoring the backup does not undo the unlock.
                    UpdateState(sms, false);

                    // sNeedBackup is nullable; only an explicit true together with a part file
                    // name triggers the comparison and a possible download.
                    if (sNeedBackup == true && !string.IsNullOrEmpty(partFn))
                    {
                        try
                        {
                            Log.Info("UpdateState to unlocked anyway need to backup");

                            KeepLocalShortcutSameWithServerLastLocked(partFn, sms);
                        }
                        catch (Exception eBackup) { Log.Exception(eBackup, "TurnUnLock"); }
                    
                    }
                }
                else
                {
                    ret = false;

                    string msg = "远程解锁失败:" + error;

                    MsgBox.ShowError(msg);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "TurnUnLock");
            }
            finally
            {
            }

            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test()
        {
            // Opens the backup selector for a sample seller with no owner window.
            ShowHistories("wxid_sampleseller01", null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ShowHistories(string seller, Window owner)
        {
            string sm = AccountHelper.GetSellerPubMain(seller);

            string[] allBackups;

            string error;

            allBackups = DownCommandApi.GetAllShortcutBackups(sm, out error);

            // An error is shown in an info box, and an empty list in an error box naming the shop.
            if (!string.IsNullOrEmpty(error))
            {
                MsgBox.ShowInfo("读取备份记录出错:" + error);
            }
            else if (allBackups == null || allBackups.Length == 0)
            {
                MsgBox.ShowError("有小店的座席尚未运行过锁定保护:" + sm + ",暂时没有锁定保护历史记录");
            }
            else
            {
                List<string> listShowStrings;
                List<string> listPartFn;
                Dictionary<string, string> dict = GetDictShowStringToPartFn(allBackups, sm, out listShowStrings, out listPartFn);

                // The response is looked up in dict, which is keyed by show string; a null or
                // empty response means nothing was picked.
                Action<string> action = delegate (string response)
                {
                    if (!response.xIsNullOrEmpty())
                    {
                        LoadThenImport(seller, sm, dict[response]);
                    }
                };

                WndLockedBackupSelector.MyShow(listShowStrings, listPartFn, owner, action);
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadThenImport(string seller, string sellerPubMain, string patfn)
        {
            Log.Info("LoadThenImport " + seller + "-" + sellerPubMain + "-" + patfn);

            // Imports the chosen backup locally, then sends the client a command made of
            // CST_CMD_NAME_DownShortcutForLock, the seller, PartFnHelper.CSTSEP and the part file
            // name.
            DoKeepLocalShortcutSameWithServerLastLocked(patfn, sellerPubMain);

            string sendToClient = DownCommandApi.CST_CMD_NAME_DownShortcutForLock + seller + PartFnHelper.CSTSEP + patfn;

            DownCommandApi.SendToClientSafe(sellerPubMain, sendToClient);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<string, string> GetDictShowStringToPartFn(

            string[] allThreeSmsPartFn, string pubTbNick,

            out List<string> listShowStrings, out List<string> listPartFn)
        {
            // Entries whose show string could not be built, because the ShowStringTmp constructor
            // caught an exception, are dropped.
            List<ShowStringTmp> listTmp = allThreeSmsPartFn.Select(a => new ShowStringTmp(a, pubTbNick))
                .Where(x => !string.IsNullOrEmpty(x.ShowString))
                .ToList();

            listTmp.Sort((l, r)=> r.CreateTime.CompareTo(l.CreateTime));//从新到旧

            // listShowStrings keeps every remaining entry, newest first.
            listShowStrings = listTmp.Select(x => x.ShowString).ToList();


            Dictionary<string, string> dict = new Dictionary<string, string>();

            foreach (var item in listTmp)
            {
                // Repeated show strings overwrite each other in newest-first order, so the oldest
                // part file name wins for a shared show string.
                dict[item.ShowString] = item.PartFn;
            }

            listPartFn = new List<string>();


            //相同的md5的条目取时间最新的
            listTmp.Sort(

                (l, r) =>
                {
                    int cmpMd5 = r.Md5.CompareTo(l.Md5);

                    if (cmpMd5 == 0)
                    {
                        cmpMd5 = r.CreateTime.CompareTo(l.CreateTime);
                    }

                    return cmpMd5;
                }
                );


            // After sorting by MD5 and then newest first, equal MD5s sit together with the newest
            // first. Removing each later duplicate and stepping i back keeps one entry per MD5.
            // Example: A (md5 x, older), B (md5 x, newer) and C (md5 y) sort to C, B, A, and A is
            // removed.
            for (int i = 1; i < listTmp.Count; i++)
            {
                var prev = listTmp[i - 1];
                var cur = listTmp[i];

                if (cur.Md5 == prev.Md5)
                {
                    listTmp.RemoveAt(i);
                    i--;
                }
            }


            listTmp.Sort(
                (l, r) =>
                {
                    return r.CreateTime.CompareTo(l.CreateTime);
                }
                );
               
             // listPartFn receives the show strings of the deduplicated entries, ordered newest
             // first again; in the example these are B and C.
             listPartFn = listTmp.Select(x => x.ShowString).ToList();


            return dict;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ShowShortcutLockLog(string sellerPubMain)
        {
            string text = DownCommandApi.GetShortcutLockLog(sellerPubMain);

            // An empty log is shown as placeholder text in the notepad window.
            if (text.xIsNullOrEmpty()) text = "没有记录";

            text.xShowStringWithNotePad();
        }

        /// <summary>
        /// Parsed view of one backup part file name, used by GetDictShowStringToPartFn for sorting
        /// and deduplicating.
        /// </summary>
        private class ShowStringTmp
        {
            public string ShowString;
            public string PartFn;
            public string Md5;

            public DateTime CreateTime;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ShowStringTmp(string partFn, string sellerPubMain)
            {
                // Exceptions are logged and leave the later fields unset; a null ShowString makes
                // GetDictShowStringToPartFn drop the entry.
                try
                {
                    PartFn = partFn;
                    Md5 = PartFnHelper.ParseMD5(partFn);
                    // CreateTime is filled through out and drives the newest-first ordering.
                    ShowString = PartFnHelper.CreateShowString(partFn, sellerPubMain, out CreateTime);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, "ShowStringTmp ctor");
                }
            }
        }
    }
}
