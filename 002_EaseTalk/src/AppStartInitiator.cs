/*
 * Runs the startup sequence once at launch. Chat records and the database start in background
 * tasks, while desk scanning, database sync and version bookkeeping run in order. It also starts
 * the HTTP server, two recurring timers for shortcut lock state and shortcut backups, and chat OCR
 * unless chats are read from window text. One-off jobs are guarded by flags in Params.
 */
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EaseTalk.AssistWindow;
using EaseTalk.AssistWindow.Widget;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.AssistWindow.Widget.Right.ShortCut;
using EaseTalk.Common;
using EaseTalk.Common.Db;
using EaseTalk.HistoryChatRecord;
using EaseTalk.Net.Core;
using EaseTalk.QnOcr;
using EaseTalk.Version;

namespace EaseTalk
{
    static class AppStartInitiator
    {
        /// <summary>Keeps the shops' shortcut lock state in step with the server.</summary>
        private static NoReEnterTimer _shortcutLockTimer;

        /// <summary>Backs up the shortcut phrases of the sellers seen, when they changed (ShortcutBackuper).</summary>
        private static NoReEnterTimer _shortcutBackupTimer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init()
        {
            // This must run first, because the fetch-method check and the once-only flags below
            // all read Params.
            Params.Init();
            TaskEx2.RunLong(() => ChatRecordManager.Init());
            TaskEx.Run(() => DbHelper.Init());
            DeskScanner.Begin();
            DbSyner.Init();
            InstalledVersionManager.TryDealInstalled();
            ClearTmpPathFiles();
            InstalledVersionManager.SaveWhenStartUp(90503);//不过这样不记录安装时间，而是记录启动时的时间
            RestoreQnUpdateOnce();//解除qn相同版本暂停
            UploadImagesOnce();//比如上传图片
            HttpSvr.MyHttpServer.Start();
            // The timers are kept in static fields, so they stay referenced for the life of the
            // process.
            _shortcutLockTimer = new NoReEnterTimer(ShortcutLockHelper.SynLockState, 30000, 5000);
            _shortcutBackupTimer = new NoReEnterTimer(BackupShortcuts, 3600000, 60000);
            if (Params.Robot.ChatRecordFetchMethod!=Params.ChatRecordFetchMethodEnum.ToWndText)
            {
                QnChatOcrManager.Start();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void UploadImagesOnce()
        {
            if (!Params.HadUploadImageOnce)
            {
                // The flag is set before the task starts, so the upload is started at most once
                // even if the task later fails.
                Params.HadUploadImageOnce = true;
                Task.Factory.StartNew(UploadImages, TaskCreationOptions.LongRunning);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void UploadImages()
        {
            ShortcutHelper.UploadImageIfServerHaveNot();
            GoodsKnowledgeManager.UploadImageIfServerHaveNot();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void BackupShortcuts()
        {
            // Each non-null nick detected recently is handed to ShortcutBackuper for a delayed
            // backup.
            foreach (var seller in QnHelper.Detected.GetLatest5SecDetectedNicksNotNull())
            {
                ShortcutBackuper.BackupAfterDelay(seller);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void RestoreQnUpdateOnce()
        {
            if (!Params.HadCleardQnUpdateBanOnce)
            {
                // The flag only becomes true when the restore reports success, so a failed restore
                // is tried again on a later call.
                Params.HadCleardQnUpdateBanOnce = QnHelper.RestoreCurrentVersionUpdate();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ClearTmpPathFiles()
        {
            try
            {
                // The folder is deleted and recreated only when it holds files; any error is
                // logged and startup carries on.
                if (Directory.GetFiles(PathEx.TmpPath).Length != 0)
                {
                    PathEx.TmpPath.DeleteC(true);
                    Directory.CreateDirectory(PathEx.TmpPath);
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void WaitForBatTimeInit()
        {
            var a = ClientTimestamp.Now;
            var c = 2000;
            BatTime.WaitForInit(c);
        }
    }
}
