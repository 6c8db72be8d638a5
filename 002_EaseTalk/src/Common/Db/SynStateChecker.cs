/*
 * Checks, per database account, whether local sync state agrees with the server, and logs the
 * outcome. Check stamps the time, gathers all database accounts and passes them to CheckInner.
 * CheckInner uploads each account's last sync timestamp and current max row id, then grades the
 * server's reply with SynCheckLogic. When accounts fail on a changed record or a timestamp
 * mismatch, or when the transfer fails, it triggers a sync and rechecks just those accounts. The
 * static PreCheckTime gates the startup check.
 */
using ErenLib;
using ErenLib.Extensions;
using EaseTalkClientServerShare.Entity.Syn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EaseTalk.Common.Db
{
    class SynStateChecker
    {
        /// <summary>
        /// Stays MinValue until the first Check runs; any Check, including the account-changed one,
        /// sets it and so stops later startup checks.
        /// </summary>
        private static DateTime PreCheckTime = DateTime.MinValue;

        #region 注册服务
        /// <summary>
        /// Runs a check only while no check has happened yet, so calls after the first do nothing.
        /// </summary>
        public static void SynCheckService_Init()
        {
            if(!IsPrecheck())
            {
                return;
            }

            if(PreCheckTime==DateTime.MinValue)
            {
                Check(CheckOccasionEnum.Init);
            }
            else
            {
                Check(CheckOccasionEnum.DoInterval);
            } 
        }

        public static void SynCheckService_DbAaccountChanged()
        {
            Check(CheckOccasionEnum.DbAccountChanged);
        }

        static bool IsPrecheck()
        {
            return PreCheckTime == DateTime.MinValue;
        }

        static Dictionary<String, SynCheckEnum> Check(CheckOccasionEnum occasion)
        {
            // Stamped before any work, so a check that throws or fails still counts as done.
            PreCheckTime = DateTime.Now;

            var dbaAccounts = Account.AccountHelper.GetAllDbAccount();

            var ret = CheckInner(occasion, dbaAccounts);

            CheckDebugOut(ret);

            return ret;
        }

        /// <summary>
        /// maxTry bounds the retries: starting from 3, the recursion runs with 2, 1 and 0, so at
        /// most three sync-and-recheck rounds follow the first pass.
        /// </summary>
        static Dictionary<String, SynCheckEnum> CheckInner(CheckOccasionEnum occasion,
            HashSet<String> dbas,
            int maxTry = 3)
        {
            var failDbas = new Dictionary<String, SynCheckEnum>();

            try
            {
                var check_up_list = new List<SynCheckUploadEntity>();
                var failPendingList = new HashSet<String>();

                //『上传』本地已记录的各数据库账号，服务端最后记录的同步记录的时间戳
                foreach (var e in dbas)
                {
                    var clientLastSynTimestamp = DbSyner.SynParams.GetLastSynTime(e);
                    // Accounts with no recorded sync time are not uploaded and get no result entry
                    // from this pass.
                    if (clientLastSynTimestamp > 0)
                    {
                        var clientMaxUnDeleteCount = DbHelper.GetCurrentMaxRowId(e);

                        // A second read that differs means the sync time moved while the row id
                        // was being read, so the pair is inconsistent and the account is queued
                        // for retry.
                        if (DbSyner.SynParams.GetLastSynTime(e) == clientLastSynTimestamp)
                        {
                            var m = new SynCheckUploadEntity
                            {
                                DbAccount = e,
                                MaxDbAccountServerSynTime = clientLastSynTimestamp,
                                Occasion = occasion,
                                ClientUnDeleteCount = clientMaxUnDeleteCount
                            };
                            check_up_list.Add(m);
                        }
                        else
                        {
                            failDbas[e] = SynCheckEnum.CancelForClientRecordChanged;
                            failPendingList.Add(e);
                        }
                    }
                }

                List<SynCheckDownloadEntity> check_down_list;
                if (Net.Api.SynCheckApi.Transfer(check_up_list, out check_down_list))
                {
                    //逻辑校验
                    foreach (var check_down in check_down_list)
                    {
                        // First throws if the server answers for an account that was not uploaded;
                        // the catch below logs it, and the results gathered so far are returned.
                        var check_up = check_up_list.First(c => c.DbAccount == check_down.DbAccount);

                        var state = SynCheckLogic(check_down, check_up);

                        failDbas[check_down.DbAccount] = state;

                        if (state == SynCheckEnum.CancelForClientRecordChanged
                         || state == SynCheckEnum.TimestampMismatch)
                        {
                            failPendingList.Add(check_down.DbAccount);
                        }
                    }
                }
                else
                {
                    failPendingList.xAddRange(dbas);
                }

                // Syncs, then rechecks only the pending accounts; the inner results are merged
                // into this pass's entries.
                if (failPendingList.Count > 0 && maxTry > 0)
                {
                    DbSyner.Sync(false);
                    failDbas.xAddOrUpdateMany(CheckInner(occasion, failPendingList, maxTry - 1));

                }
            }

            catch (Exception e)
            {
                Log.Exception(e, message: $"{nameof(DbSyner)}.{nameof(CheckInner)} 控制流完成自动停止");
            }

            return failDbas;
        }

        static void CheckDebugOut(Dictionary<String, SynCheckEnum> d)
        {
            var stb = new StringBuilder();
            stb.AppendLine("Db同步校验结果：");

            foreach (var kv in d)
            {
                stb.AppendLine(string.Format("账号 {0} :   {1}", kv.Key, kv.Value.ToString()));
            }

            Log.Info(stb.ToString());
        }


        /// <summary>
        /// Ok needs the server to allow the check, the server's newest timestamp to be no later
        /// than the client's, and equal undeleted counts. For example, server 100 against client
        /// 120 with counts 5 and 5 gives Ok, while server 130 gives TimestampMismatch.
        /// </summary>
        static SynCheckEnum SynCheckLogic(
            SynCheckDownloadEntity d,
            SynCheckUploadEntity check_up)
        {
            SynCheckEnum state = SynCheckEnum.Unknown;
            if (d.IsServerAllowSynCheck)
            {
                if(d.MaxDbAccountServerTimestamp<= check_up.MaxDbAccountServerSynTime)
                {
                    if(d.UnDeleteRecordCount == check_up.ClientUnDeleteCount)
                    {
                        state = SynCheckEnum.Ok;
                    }
                    else
                    {
                        state = SynCheckEnum.UnDeleteCountMismath;
                    }
                }
                else
                {
                    state = SynCheckEnum.TimestampMismatch;
                }
                    
            }
            else
            {
                state = SynCheckEnum.ServerBanSynCheck;
            }

            return state;
        }

        #endregion
    }
}
