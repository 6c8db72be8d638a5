/*
 * On download initialization, passes the downloaded shop data to
 * V2V3RuleConvert.ConvertAllV2RuleToV3IfNeed, with the call wrapped in DispatcherEx.xInvoke.
 */
using EaseTalkClientServerShare.Entity;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Windows;
using ErenLib.Wpf.Controls;
using Wpf = ErenLib.Wpf;
using EaseTalk.RobotV2;
using ErenLib.Wpf.Extensions;

namespace EaseTalk.ControllerNs
{
    class DoOnce
    {
        /// <summary>
        /// 下载初始化,首次下载和重同步时做一些必须一次性的事
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitOnDownload(LoginDownloadEntity down)
        {
            DispatcherEx.xInvoke(() =>
            {
                // Only ShopDatas is read from the download entity; nothing else in it is touched
                // here.
                V2V3RuleConvert.ConvertAllV2RuleToV3IfNeed(down.ShopDatas);
            });
        }
    }
}
