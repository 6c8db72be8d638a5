/*
 * Keeps a process-wide clock of .NET ticks that starts from a persisted or database-derived floor
 * and is later moved forward to the server's time when the server is ahead. The static constructor
 * seeds the Ticker and starts a 6-second timer. TimerLoop persists the current record timestamp
 * and asks the server for its time until _waitHandler is set, then disposes the timer. Callers
 * block on WaitForTimestampAcquiredEnsured before network work, and they read even sync stamps or
 * the odd record stamp just above.
 */
using System;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Db.Sqlite;
using ErenLib.Wpf.Extensions;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using EaseTalk.Common;

namespace EaseTalk.Net.Core
{
    public class ClientTimestamp
    {
        /// <summary>
        /// Replaced as a whole on server sync; reads go through SyncTimestampGmt under
        /// _tickReadSynObj.
        /// </summary>
        private static Ticker _ticker;
        private static Timer _timer;
        /// <summary>
        /// Only ever incremented, so the connection-failure box appears at most once per run.
        /// </summary>
        private static int _tipFailTimes = 0;
        public static bool IsOk = false;
        private static object _tickReadSynObj = new object();
        /// <summary>
        /// Set once the first server reply has been handled, whether or not its time was adopted;
        /// never reset.
        /// </summary>
        private static ManualResetEventSlim _waitHandler = new ManualResetEventSlim(false);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Init()
        {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        static ClientTimestamp()
        {
            try
            {
                var t = DateTime.Now;
                // Starts above both the last persisted running stamp and the newest modify tick in
                // the database, so new stamps sort after old ones; e.g. persisted 500 and db 700
                // give 701, and SyncTimestampGmt then returns 702.
                var x = Math.Max(ParamsCt.LastRunMaxSyncTimestamp, DbHelper.GetMaxModifyTick()) + 1;
                if (x < 1) x = 1;
                _ticker = new Ticker(x);
                // Due time 0 runs the first sync attempt immediately on a pool thread, then every
                // 6000 ms.
                _timer = new Timer(TimerLoop, null, 0, 6000);
            }
            catch (Exception ex)
            {
                Log.Error("ClientTimestamp create error:" + ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DealAppClose()
        {
            // Persists the final stamp so the next run's constructor starts above it.
            SetRunningTimestamp();
            _timer?.Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetRunningTimestamp()
        {
            ParamsCt.LastRunMaxSyncTimestamp = RecordTimestampGmt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static async void TimerLoop(object state)
        {
            try
            {
                SetRunningTimestamp();
                // After a sync the next tick takes the else branch and stops the timer.
                if (!_waitHandler.IsSet)
                {
                    var t0 = DateTime.Now;
                    if (Api.DownCommandApi.ReportClientStart(out var ticks))
                    {
                        AsyncInitTimestampCallback2(ticks, t0);
                    }
                    else
                    {
                        Log.Error("ClientTimestamp: ReportClientStart failed");
                        // The user is only told once, and only when the AppStartTime check with 2
                        // passes.
                        if (_tipFailTimes == 0 && Params.AppStartTime.xIsTimeElapseMoreThanMinute(2))
                        {
                            ++_tipFailTimes;
                            MsgBox.Show("网络连接失败，无法通讯，请在系统设置页面检查服务器主机与端口，并确保网络正常", null, 30);
                        }
                    }
                }
                else
                {
                    _timer.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AsyncInitTimestampCallback2(long tick, DateTime t0)
        {
            // Started before the acceptance check, so it runs even when the server time is
            // rejected.
            Tellevan.TellevanSyncReportAction.LoginOnceAsync();

            // Example: a reply 0.4 s after t0 is 4,000,000 ticks, so 2,000,000 are added.
            tick += (DateTime.Now - t0).Ticks / 2; //粗略减去网络开销时间

            // Only moves the clock forward; a server time behind the local record stamp is logged
            // and ignored so stamps never go backward.
            if (tick >= RecordTimestampGmt)
            {
                _ticker = new Ticker(tick);
                SetRunningTimestamp();
                IsOk = true;
                Log.Info(string.Format("ClientTimestamp sync from server: {0} {1}", tick, new DateTime(tick)));
            }
            else
            {
                Log.Error(string.Format("ClientTimestamp not sync from server!: local {2} {3}, remote {0} {1}. Using local.",
                    tick, new DateTime(tick), RecordTimestampGmt, new DateTime(RecordTimestampGmt)));
            }
            // Released in both branches so waiters are not held when the local clock is kept.
            _waitHandler.Set();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test()
        {
            var x = SyncTimestampGmt;
            // Checks the parity rule: sync stamps are even, record stamps odd and one larger.
            Trace.Assert(x % 2 == 0);
            var y = RecordTimestampGmt;
            Trace.Assert(y % 2 == 1 && x < y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WaitForTimestampAcquiredEnsured()
        {
            if (!_waitHandler.IsSet)
            {
                var t0 = DateTime.Now;
                var isacquired = false;
                // Waits in 100 ms slices for at most 100 seconds, calling DispatcherEx.DoEvents
                // between slices; app closing ends the wait early.
                while (t0.xElapse().TotalSeconds < 100 && !Params.IsAppClosing)
                {
                    if (_waitHandler.Wait(100))
                    {
                        isacquired = true;
                        break;
                    }
                    DispatcherEx.DoEvents();
                }

                // Returns without throwing when the app is closing, even if no time was acquired.
                if (!isacquired && !Params.IsAppClosing)
                {
                    throw new Exception("等待获取系统时间戳超时，无法正常获取系统时间。请尝试重新启动软件。");
                }
            }
        }

        public static DateTime Now
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new DateTime(SyncTimestampGmt).ToLocalTime();
            }
        }

        public static long SyncTimestampGmt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (_tickReadSynObj)
                {
                    var x = _ticker.Tick;
                    // Rounds an odd tick up: tick 1001 yields 1002, tick 1000 stays 1000.
                    if(x%2!=0)x++;//最低位是1
                    return x;
                }
            }
        }

        public static long RecordTimestampGmt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Always odd and one above the even sync stamp, e.g. 1002 gives 1003.
                return SyncTimestampGmt + 1;
            }
        }

        class Ticker
        {
            /// <summary>
            /// Time is the base plus Stopwatch elapsed ticks, so it advances monotonically from the
            /// base regardless of wall-clock changes.
            /// </summary>
            public Ticker(long a)
            {
                Util.Assert(a >= 0);
                _tickBase = a;
                _watch = new Stopwatch();
                _watch.Start();
            }

            public long Tick
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return _tickBase + _watch.Elapsed.Ticks;
                }
            }
            private long _tickBase;
            private Stopwatch _watch;
        }

        static class ParamsCt
        {
            public static long LastRunMaxSyncTimestamp
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    // Returns 0 when nothing was stored yet, which leaves the database tick to
                    // decide the floor.
                    return PersistentParams.GetParam("ClientTimestamp.LastRunMaxSyncTimestamp", 0L);
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    Util.Assert(value >= 0, "", "ClientTimestamp.LastRunMaxSyncTimestamp");
                    PersistentParams.TrySaveParam("ClientTimestamp.LastRunMaxSyncTimestamp", value);
                }
            }

        }
    }

}
