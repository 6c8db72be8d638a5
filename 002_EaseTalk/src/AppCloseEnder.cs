/*
 * Runs the shutdown sequence: it raises the closing flags that other code reads, lets
 * SeriableObject and ClientTimestamp handle closing, and logs out any accounts still online before
 * NoReEnterTimer is told the app has closed.
 */
using System.Windows;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using EaseTalk.Common.Db;
using EaseTalk.Net;
using EaseTalk.Net.Api;
using EaseTalk.Net.Core;
using EaseTalk.QnOcr;
using System.Runtime.CompilerServices;
using EaseTalk.Common;
using ErenLib.FileSerializer;
using Top.Api;

namespace EaseTalk
{
    class AppCloseEnder
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void End()
        {
            Top.Api.Log.IsAppClosed = true;
            Params.IsAppClosing = true;
            SeriableObject.DealAppClose();
            var names = QnHelper.Detected.GetOnlineTbAccountNames();
            // The logout and the server time query are both skipped when no account is online.
            if (!names.xIsNullOrEmpty())
            {
                LogoutApi.Do(QnHelper.Detected.GetOnlineTbAccountNames());
                DbSyner.QueryGetCurrentTime(false);
            }
            ClientTimestamp.DealAppClose();
            NoReEnterTimer.IsAppClosed = true;
        }
    }
}
