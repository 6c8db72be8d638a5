/*
 * Sends a nick, a work mode and an action to the WorkMode endpoint. WorkModeWatch always uses the
 * Watch action. Transfer logs a failed call but still returns its state, and WorkModeWatch keeps
 * only Data.
 */
using EaseTalk.Common;
using EaseTalk.Net.Core;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using System;

namespace EaseTalk.Net.Api
{
    class WorkModeApi
    {
        public static WorkModeDownloadEntity WorkModeWatch(string nick, WorkModeEnum mode)
        {
            var downEnt = Transfer(nick, mode, WorkModeUploadActionEnum.Watch);
            // The call state and Error are dropped here, so callers see only whatever Data holds,
            // even after a failure.
            return downEnt.Data;
        }

        private static DownloadEntity<WorkModeDownloadEntity> Transfer(string nick, WorkModeEnum mode,
            WorkModeUploadActionEnum act)
        {
            var wmodeEnt = new WorkModeUploadEntity()
            {
                Nick = nick,
                Action = act,
                WorkMode = mode
            };

            var downState = NetApiCaller.TransferData<WorkModeUploadEntity, WorkModeDownloadEntity>(
                    ApiNameEnum.WorkMode,
                    wmodeEnt);
            // A failure is logged with the server's error text instead of thrown, and downState is
            // returned either way.
            if (!downState.IsOk())
            {
                ErenLib.Log.Error("WorkModeWatch:" + downState.Error, 
                    nameof(WorkModeApi), nameof(Transfer), 50);
            }
            return downState;
        }
    }
}
