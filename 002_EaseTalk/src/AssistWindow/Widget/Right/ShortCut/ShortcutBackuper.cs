/*
 * Backs up a seller's shortcut data, but only when a record in the seller's public or private
 * shortcut database has a modify tick newer than the stored backup tick. BackupInner checks this,
 * then thins the existing backup directories, saves the newest tick and exports a fresh copy into
 * the seller's backup directory. Thinning works per time window and keeps the oldest, newest and
 * middle entry of each window. BackupNewPubCopy exports on demand and returns the count and the
 * export paths through out parameters.
 */
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalkClientServerShare.Entity;
using static EaseTalk.Common.Params;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    internal class ShortcutBackuper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void BackupAfterDelay(string seller, int delaySeconds = 60)
        {
            // A random offset from Next(0, 30) is added before the value is turned into
            // milliseconds; with the default 60 and an offset of 10, the call runs after 70000 ms.
            delaySeconds += RandomEx.Rand.Next(0, 30);
            DelayCaller.CallAfterDelay(
                () =>
                {
                    BackupInner(seller);
                }, delaySeconds * 1000, false);
        }
    
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test(string seller)
        {
            // Runs the same check, prune and export path right away, with no delay.
            BackupInner(seller);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void BackupInner(string seller)
        {
            // Exceptions from the check or the pruning are logged and not passed on, so they never
            // reach the delayed caller.
            try
            {
                if (NeedBackup(seller))
                {
                    // Pruning runs before the export, so the copy made in this pass is never a
                    // deletion candidate.
                    CleanOldBackups(seller);
                    // The tick is saved before the export, and BackupNewCopy catches its own
                    // errors, so a failed export is not retried until the data changes again.
                    SaveLastModifyTick(seller);
                    BackupNewCopy(seller);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, AString.JGNINCJLKMICIGNJCFAJCJMGLCFEHELDHLL(442899));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SaveLastModifyTick(string seller)
        {
            var time_shortcut = GetMaxModifyTick(AccountHelper.ToPubDbAccountThatReferTo(seller));
            var time_shortcutCatalog = GetMaxModifyTick(AccountHelper.GetPrivateDbAccount(seller));
            // Takes the highest tick over both databases and both entity types, which is the same
            // set NeedBackup compares against.
            var tick = Math.Max(time_shortcut, time_shortcutCatalog);
            Shortcut.SetBackupTick(seller, tick);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static long GetMaxModifyTick(string dbPath)
        {
            // Starting at 0 means an empty database gives 0, so any record with a positive tick
            // counts as newer.
            long t = 0;
            DbHelper.DoForAllRecordSp<ShortcutEntity>(
                a => {
                    if (a.ModifyTick > t)
                    {
                        t = a.ModifyTick;
                    }
                }, dbPath, false);
            DbHelper.DoForAllRecordSp<ShortcutCatalogEntity>(
                a => {
                    if (a.ModifyTick > t)
                    {
                        t = a.ModifyTick;
                    }
                }, dbPath, false);
            return t;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void BackupNewCopy(string seller)
        {
            try
            {
                // The name combines the backup directory, the current time, the public-database
                // count and the private-database count.
                var fn = string.Format(AString.JGNINCJLKMICIGNJCFAJCJMGLCFEHELDHLL(443002), ToBkDir(seller), DateTimeEx.xToString2(DateTime.Now), GetPostCount(seller), GetShortcutCount(seller));
                ExporterV3.Export(fn, seller);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, AString.JGNINCJLKMICIGNJCFAJCJMGLCFEHELDHLL(443035));
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void BackupNewPubCopy(string sellerMain, out int pubCount, out string pubfn, out string pubdir)
        {
            // These defaults stay in place if anything below throws, so callers can tell that the
            // export failed.
            pubCount = -1;
            pubfn = null; pubdir = null;
            try
            {
                pubCount = GetPostCount(sellerMain);
                var fn = string.Format(AString.JGNINCJLKMICIGNJCFAJCJMGLCFEHELDHLL(443002), ToBkDir(sellerMain), DateTimeEx.xToString2(DateTime.Now), pubCount, GetShortcutCount(sellerMain));
                ExporterV3.Export(fn, sellerMain, out pubfn, out pubdir);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, AString.JGNINCJLKMICIGNJCFAJCJMGLCFEHELDHLL(443067));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetShortcutCount(string seller)
        {
            var path = AccountHelper.GetPrivateDbAccount(seller);
            return DbHelper.Count<ShortcutEntity>(null, path, true);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetPostCount(string seller)
        {
            // Counts ShortcutEntity rows in the public database, while GetShortcutCount counts the
            // same type in the private one.
            var path = AccountHelper.ToPubDbAccountThatReferTo(seller);
            return DbHelper.Count<ShortcutEntity>(null, path, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CleanOldBackups(string seller)
        {
            var items = GetBkDirs(seller);
            // All windows are measured from midnight today.
            var t0 = DateTime.Now.Date;
            // Everything older than seven days forms one window, so only its first, middle and
            // last entries survive.
            DeleteForConditionTime(DateTime.MinValue, t0.AddDays(-7), items);
            DeleteForConditionTime(t0.AddDays(-7), t0.AddDays(-2), items);
            for (int i = -1; i > -8; --i)
            {
                // With i = -1 the window is (two days ago, yesterday]; each pass moves one day
                // further back.
                DeleteForConditionTime(t0.AddDays(i - 1), t0.AddDays(i), items);
            }
            // Prunes today's entries last, using different keep rules.
            DeleteForConditionTime(items);
        }
   
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DeleteForConditionTime(Dictionary<string,DateTime>  items)
        {
            var t0 = DateTime.Now.Date;
            // Keeps the first three, the middle one and the last seven; with 12 entries, i is 6
            // and j runs from 3 to 4, so indices 3 and 4 are deleted. With 10 or fewer entries,
            // nothing is deleted.
            var files = items.Where(a => a.Value > t0).OrderBy(a=>a.Value).ToList();
            var i = files.Count/2;
            for (int j = 3; j < files.Count - 7; j++)
            {
                if (j != i)
                    files[j].Key.DeleteC(true);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DeleteForConditionTime(DateTime min,DateTime max, Dictionary<string, DateTime> items)
        {
            // The lower bound is exclusive and the upper bound inclusive; with 5 entries, i is 2,
            // so indices 1 and 3 are deleted and 0, 2 and 4 remain.
            var files = items.Where(a => a.Value > min && a.Value <= max).OrderBy(a => a.Value).ToList();
            var i = files.Count / 2;
            for (int j = 1; j < files.Count - 1; j++)
            {
                if(j!=i)
                    files[j].Key.DeleteC(true);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<string, DateTime> GetBkDirs(string seller)
        {
            var p = ToBkDir(seller);
            var ds = Directory.GetDirectories(p);
            var dc = new Dictionary<string, DateTime>();
            foreach (var sd in ds.xSafeForEach())
            {
                var time = GetTime(sd);
                if (time.HasValue)
                {
                    // Directories whose names yield no time are left out, so pruning never deletes
                    // them.
                    dc[sd] = time.Value;
                }
            }
            return dc;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DateTime? GetTime(string sd)
        {
            // Keeps only the text before the first '(' in the last path segment; a name with no
            // '(' gives null.
            var ss = sd.GetRightSectionOfPath(true);
            var index = ss.IndexOf('(');
            if (index < 0)
                return null;
            ss = ss.Substring(0, index);
            return DateTimeEx.ParseDateTimeForToString2(ss);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ToBkDir(string seller)
        {
            return (AString.JGNINCJLKMICIGNJCFAJCJMGLCFEHELDHLL(443109) + seller.xToFilename()).GetSubDirOfData();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool NeedBackup(string seller)
        {
            var t_db = Shortcut.GetBackupTick(seller);
            // The comparison is strictly greater than the saved tick, so records stamped exactly
            // at that tick do not start another backup.
            return (HasModifiedSince(AccountHelper.ToPubDbAccountThatReferTo(seller), t_db)
                || HasModifiedSince(AccountHelper.GetPrivateDbAccount(seller), t_db));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasModifiedSince(string dbPath, long tick)
        {
            return DbHelper.Exists<ShortcutEntity>(a => a.ModifyTick > tick, dbPath, false) || DbHelper.Exists<ShortcutCatalogEntity>(a => a.ModifyTick > tick, dbPath, false);
        }
    }
}
