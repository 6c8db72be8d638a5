using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EaseTalk.Common.Account;
using EaseTalk.ControllerNs;
using EaseTalk.Net.Api;
using EaseTalk.Net.Core;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using ErenLib;
using ErenLib.Db.Sqlite;
using ErenLib.Misc;

namespace EaseTalk.Common.Db
{
    /// <summary>
    /// Keeps the local store of every DB account in step with the server. A sync round sends,
    /// per account, the records changed since the last upload with the server tick reached so
    /// far, and saves what the server sends back (records stored there after that tick). Rounds
    /// repeat while a side still has a full batch. Init starts a periodic sync.
    /// </summary>
    public static partial class DbSyner
    {
        private const int IntervalMs = 3 * 60 * 1000;
        private const int MaxRounds = 50;

        private static readonly object _synobj = new object();
        private static NoReEnterTimer _timer;
        private static readonly object _loginSynobj = new object();
        private static HashSet<string> _loggedInSellers = new HashSet<string>();

        /// <summary>While false no sync runs (set false while local data is being repaired).</summary>
        public static bool IsSynReady { get; set; }

        /// <summary>Switches the sync on or off (IsSynReady), e.g. off while the program itself writes a user's data.</summary>
        public static void SetUserEnabled(bool enabled)
        {
            IsSynReady = enabled;
        }

        /// <summary>Raised after each sync, ok or not.</summary>
        public static event EventHandler<SynFinishedEventArgs> SynFinished;

        /// <summary>Raised after a sync that saved records from the server.</summary>
        public static event EventHandler DbSyncInvoked;

        public class SynFinishedEventArgs : EventArgs
        {
            public bool IsOk;
            public int DownloadCount;
            /// <summary>Why the sync failed; null when it was ok.</summary>
            public string Error;
        }

        public static void Init()
        {
            IsSynReady = true;
            if (_timer == null)
            {
                _timer = new NoReEnterTimer(() => Sync(), IntervalMs, 0);
            }
        }

        /// <summary>Starts a sync in the background; SynFinished tells its end.</summary>
        public static void Start(bool needCheck)
        {
            Task.Factory.StartNew(() => Sync(needCheck), TaskCreationOptions.LongRunning);
        }

        public static Task<bool> SyncAsync()
        {
            return Task.Factory.StartNew(() => Sync(), TaskCreationOptions.LongRunning);
        }

        /// <summary>Fetches what the server holds (a sync: it downloads as it uploads).</summary>
        public static bool DownloadInfo(bool needCheck) => Sync(needCheck);

        /// <summary>Sends the local changes to the server (a sync).</summary>
        public static bool UploadInfo() => Sync();

        /// <summary>
        /// One full sync of every DB account, after a login of the detected sellers when their set
        /// changed. With needCheck the sync state is checked against the server afterwards (once
        /// per run, see SynStateChecker); the checker itself syncs without.
        /// </summary>
        public static bool Sync(bool needCheck = true)
        {
            if (!IsSynReady) return false;
            var sellers = QnHelper.Detected.AllDetectedAccounts();
            LoginIfSellersChanged(sellers);
            bool ok;
            int downCount = 0;
            lock (_synobj)
            {
                ok = SyncAllAccounts(AccountsOf(sellers), ref downCount);
            }
            if (downCount > 0) DbSyncInvoked?.Invoke(null, EventArgs.Empty);
            SynFinished?.Invoke(null, new SynFinishedEventArgs { IsOk = ok, DownloadCount = downCount, Error = ok ? null : "数据同步失败" });
            if (ok && needCheck) SynStateChecker.SynCheckService_Init();
            return ok;
        }

        /// <summary>
        /// The accounts a sync covers: those the local store holds records for, and the public and
        /// private accounts of the sellers detected (a new install holds none of theirs yet).
        /// </summary>
        private static HashSet<string> AccountsOf(string[] sellers)
        {
            var accounts = AccountHelper.GetAllDbAccount();
            foreach (var seller in sellers)
            {
                accounts.Add(AccountHelper.GetPublicDbAccount(seller));
                accounts.Add(AccountHelper.GetPrivateDbAccount(seller));
            }
            return accounts;
        }

        /// <summary>
        /// Logs the detected sellers in when their set changed since the last good login, and hands
        /// the download on (DoOnce). Runs outside the sync lock, as the download syncs again.
        /// </summary>
        private static void LoginIfSellersChanged(string[] sellers)
        {
            LoginDownloadEntity down;
            lock (_loginSynobj)
            {
                if (sellers.Length == 0 || _loggedInSellers.SetEquals(sellers)) return;
                if (!LoginApi.Login(sellers.ToList(), out down)) return;
                _loggedInSellers = new HashSet<string>(sellers);
            }
            DoOnce.InitOnDownload(down);
        }

        private static bool SyncAllAccounts(HashSet<string> dbAccounts, ref int downCount)
        {
            if (dbAccounts.Count == 0) return true;
            try
            {
                for (int round = 0; round < MaxRounds; round++)
                {
                    var upToTick = ClientTimestamp.SyncTimestampGmt;
                    var ups = new List<SynUploadEntity>();
                    var upTicks = new Dictionary<string, long>();
                    bool more = false;
                    foreach (var acc in dbAccounts)
                    {
                        var changed = DbHelper.GetUpdatedRecord(acc, SynParams.GetLastUploadTick(acc), upToTick)
                            .OrderBy(r => r.ModifyTick).Take(ShareParams.MaxUploadRecordCount).ToList();
                        // A full batch uploads up to its newest record; the rest goes next round.
                        if (changed.Count == ShareParams.MaxUploadRecordCount)
                        {
                            more = true;
                            upTicks[acc] = changed.Last().ModifyTick;
                        }
                        else
                        {
                            upTicks[acc] = upToTick;
                        }
                        ups.Add(new SynUploadEntity
                        {
                            DbAccount = acc,
                            DataList = changed,
                            ServerSynTick = SynParams.GetLastSynTime(acc),
                        });
                    }

                    List<SynDownloadEntity> downs;
                    if (!SynDataApi.Transfer(ups, out downs))
                    {
                        return false;
                    }
                    foreach (var down in downs)
                    {
                        if (down.DataList != null && down.DataList.Count > 0)
                        {
                            DbHelper.ProcSynJsons(down.DataList);
                            downCount += down.DataList.Count;
                            more |= down.DataList.Count == ShareParams.MaxDownloadRecordCount;
                        }
                        SynParams.SetLastSynTime(down.DbAccount, down.ServerSynTick);
                    }
                    foreach (var kv in upTicks)
                    {
                        SynParams.SetLastUploadTick(kv.Key, kv.Value);
                    }
                    if (!more) return true;
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(DbSyner), nameof(Sync));
                return false;
            }
        }

        /// <summary>The next sync uploads every record of every account again (the download side is kept).</summary>
        public static void UploadAllDataNextTime()
        {
            foreach (var acc in AccountHelper.GetAllDbAccount())
            {
                SynParams.SetLastUploadTick(acc, 0L);
            }
        }

        /// <summary>Forgets what was synced, so the next sync uploads and downloads everything.</summary>
        public static bool ReSynDataFromServer()
        {
            SynParams.Reset();
            return Sync();
        }

        /// <summary>Syncs again in the background, for the accounts now in use (after a shop's data account changed).</summary>
        public static void SetupWatch(bool needCheck)
        {
            Start(needCheck);
        }

        /// <summary>
        /// Asks the server clock and logs how far the client clock is from it.
        /// </summary>
        public static void QueryGetCurrentTime(bool isAsync)
        {
            Action query = () =>
            {
                var t0 = DateTime.UtcNow;
                var r = TimestampApi.Down();
                if (r.IsOk())
                {
                    Log.Info($"server time {new DateTime(r.Data.Timestamp)}, client off by {new TimeSpan(ClientTimestamp.SyncTimestampGmt - r.Data.Timestamp - (DateTime.UtcNow - t0).Ticks / 2)}");
                }
                else
                {
                    Log.Error("QueryGetCurrentTime: " + r.Error);
                }
            };
            if (isAsync) Task.Factory.StartNew(query);
            else query();
        }

        /// <summary>
        /// Per DB account: the server tick reached by the last sync and the local ModifyTick up to
        /// which changes were uploaded, kept across runs.
        /// </summary>
        public static class SynParams
        {
            private const string SynTimeKey = "Params.LastSynTickGmt";
            private const string UploadTickKey = "DbSyner.LastUploadTick";
            private const string AccountsKey = "DbSyner.SynedAccounts";

            public static long GetLastSynTime(string dbAccount)
            {
                return PersistentParams.GetParam2Key(SynTimeKey, dbAccount, 0L);
            }

            public static void SetLastSynTime(string dbAccount, long serverTick)
            {
                PersistentParams.TrySaveParam2Key(SynTimeKey, dbAccount, serverTick);
                var accounts = SynedAccounts();
                if (accounts.Add(dbAccount)) PersistentParams.TrySaveParam(AccountsKey, accounts.ToList());
            }

            public static long GetLastUploadTick(string dbAccount)
            {
                return PersistentParams.GetParam2Key(UploadTickKey, dbAccount, 0L);
            }

            public static void SetLastUploadTick(string dbAccount, long tick)
            {
                PersistentParams.TrySaveParam2Key(UploadTickKey, dbAccount, tick);
            }

            /// <summary>Every account synced so far starts again from nothing.</summary>
            public static void Reset()
            {
                foreach (var acc in SynedAccounts())
                {
                    PersistentParams.TrySaveParam2Key(SynTimeKey, acc, 0L);
                    PersistentParams.TrySaveParam2Key(UploadTickKey, acc, 0L);
                }
            }

            private static HashSet<string> SynedAccounts()
            {
                return new HashSet<string>(PersistentParams.GetParam(AccountsKey, new List<string>()) ?? new List<string>());
            }
        }
    }
}
