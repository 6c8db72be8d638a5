/*
 * Builds the tray icon's help submenu and holds the click handlers behind it. Create attaches each
 * handler to a menu item through the notify icon, so the handlers run only on user clicks and
 * share no instance state. Most handlers hand work to other components: opening folders or pages,
 * showing or copying the log, checking for updates, or querying the license and login-account
 * APIs. The re-download path has its own rules. IsCanReSyn checks a per-day counter kept as a
 * persisted array of dates and records a new entry when the check passes. Only then does
 * OnResynClicked start the server sync.
 */
using ErenLib.Extensions;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using EaseTalk.Common;
using EaseTalk.Help;
using EaseTalk.Version;
using ErenLib;
using EaseTalk.AssistWindow.NotifyIcon.WorkMode;
using System.IO;
using EaseTalkClientServerShare.Entity.Api.License;
using EaseTalk.Net.Api;
using EaseTalk.Common.Db;
using System.Runtime.CompilerServices;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.AssistWindow.NotifyIcon.MenuCreator
{
    class HelpMenuCreator
    {
        /// <summary>
        /// Daily cap on re-download requests. IsTodayCanResyn allows a request while fewer than
        /// this many entries dated today are stored, and SaveResynTimings passes it when trimming
        /// the stored list.
        /// </summary>
        private const int MaxResynTimePerDay = 40;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Create(CtlNotifyIcon notifyIcon)
        {
            // Items appear in the order they are added, and each GetMenuSep call separates one
            // group of items from the next.
            var menu = notifyIcon.AddHelpMenu();
            menu.DropDownItems.Add(notifyIcon.CreateItem("新手/入门引导", OnFirstStepClicked));
            menu.DropDownItems.Add(notifyIcon.CreateItem("旺梦/最新功能", OnNewFeatureClicked));
            menu.DropDownItems.Add(notifyIcon.CreateItem("联系/投诉/反馈", OnContactClicked));
            menu.DropDownItems.Add(notifyIcon.CreateItem("订阅/授权", OnLicenseClicked));
            menu.DropDownItems.Add(notifyIcon.GetMenuSep());

            menu.DropDownItems.Add(notifyIcon.CreateItem("查看软件目录", OnOpenAppCatalogClicked));
            menu.DropDownItems.Add(notifyIcon.CreateItem("查看数据目录", OnOpenDataCatalogClicked));
            menu.DropDownItems.Add(notifyIcon.GetMenuSep());

            menu.DropDownItems.Add(notifyIcon.CreateItem("重新下载数据", OnResynClicked));
            menu.DropDownItems.Add(notifyIcon.GetMenuSep());

            menu.DropDownItems.Add(notifyIcon.CreateItem("更新/检查新版", OnUpdateClicked));
            menu.DropDownItems.Add(notifyIcon.CreateItem("移动端/遥控", OnVersionSelectClicked));
            menu.DropDownItems.Add(notifyIcon.GetMenuSep());

            menu.DropDownItems.Add(notifyIcon.CreateItem("查看日志", OnShowLogClicked));
            menu.DropDownItems.Add(notifyIcon.CreateItem("复制日志", OnCopyLogClicked));
            menu.DropDownItems.Add(notifyIcon.CreateItem("清空日志", OnClearLogClicked));
            menu.DropDownItems.Add(notifyIcon.GetMenuSep());

            menu.DropDownItems.Add(notifyIcon.CreateItem("诊断检查权限", OnLicenseInfoClicked));
            menu.DropDownItems.Add(notifyIcon.CreateItem("登录账号权限", OnLookQuotaClicked));
            menu.DropDownItems.Add(notifyIcon.CreateItem("(设置)参数配置", OnSettingClicked));
            menu.DropDownItems.Add(notifyIcon.GetMenuSep());

            menu.DropDownItems.Add(notifyIcon.CreateItem("(报告Bug)系统状况", OnSystemInfoClicked));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnOpenDataCatalogClicked(object sender, EventArgs e)
        {
            try
            {
                // Process.Start with a directory path opens it in the shell's file browser.
                // Failures are only logged, so the user sees no message.
                System.Diagnostics.Process.Start(PathEx.DataDir);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #region 重新下载数据
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnResynClicked(object sender, EventArgs e)
        {
            // IsCanReSyn records this attempt as soon as it passes, so the count grows before the
            // sync starts and the attempt counts whatever the sync then does.
            if (IsCanReSyn())
            {
                // The nicks returned by GetLatest5SecDetectedNicksNotNull are listed so the user
                // sees which sellers the re-download covers.
                string res = string.Format("下载成功\r\n\r\n将会把以下卖家的数据下载一次：\r\n\r\n{0}", EaseTalk.Common.QnHelper.Detected.GetLatest5SecDetectedNicksNotNull().xToString());
                EaseTalk.Common.MsgBox.Warn(res);

                DbSyner.ReSynDataFromServer();
            }
            else
            {
                // The refusal text shows the cap, so it stays correct if MaxResynTimePerDay
                // changes.
                EaseTalk.Common.MsgBox.Confirm(string.Format("已达到今日下载数据最大次数(<{0}次/天)，请用户稍后再尝试", MaxResynTimePerDay));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsCanReSyn()
        {
            // The check and the recording happen together here, so callers never save a timing
            // separately.
            bool isOk = false;

            // The storage key is "arrysayTime", the text of nameof(arrysayTime) in
            // SaveResynTimings, so its parameter must keep that exact name; renaming it changes
            // the key and loses or splits the stored history.
            var arrysayTime= ErenLib.Db.Sqlite.PersistentParams.GetParam<DateTime[]>("arrysayTime");
            // Only a passing check writes a new entry, so refused clicks never add to the history.
            if (IsTodayCanResyn(arrysayTime))
            {
                isOk = true;
                SaveResynTimings(arrysayTime);
            }
            return isOk;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SaveResynTimings(DateTime[] arrysayTime)
        {
            // A null history starts over with a single entry for today.
            if (arrysayTime == null)
            {
                arrysayTime = new DateTime[] {  DateTime.Now.Date };
            }
            else
            {
                List<DateTime> times = new List<DateTime>();

                //添加自己
                DateTime thisAdd = DateTime.Now.Date;

                //只添加当天下载的，过期的流弃。
                foreach (var item in arrysayTime.xSafeForEach())
                {
                    // Dates from earlier days are dropped, so the stored array only ever holds
                    // today's entries plus the new one. For example, stored [yesterday, today,
                    // today] becomes [today, today, today].
                    if (item.Date >= thisAdd)
                    {
                        times.Add(item);
                    }
                }
                // The new entry is the date only, not the time of day, so every entry from one day
                // is equal and the by-date count in IsTodayCanResyn matches. The list is then
                // passed to xRemoveFromIndex with the cap.
                times.Add(thisAdd);
                times.xRemoveFromIndex(MaxResynTimePerDay);
                arrysayTime = times.ToArray();

            }
            ErenLib.Db.Sqlite.PersistentParams.TrySaveParam(nameof(arrysayTime), arrysayTime);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsTodayCanResyn(DateTime[] arrysayTime)
        {
            bool isOk = false;
            int daysum = 0;
            DateTime today = DateTime.Now.Date;
            // Counts entries dated today or later. With 39 stored for today the check passes (39 <
            // 40) and the saved list reaches 40. After that, every click is refused until the date
            // changes.
            foreach (var item in arrysayTime.xSafeForEach())
            {
                if (item.Date >= today)
                {
                    daysum++;
                }
            }
            isOk = daysum < MaxResynTimePerDay;
            return isOk;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnVersionSelectClicked(object sender, EventArgs e)
        {
            WndVersionSelector.MyShow();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnLookQuotaClicked(object sender, EventArgs e)
        {

            try
            {
                // Only clients from the detector's valid roster are queried. An empty set ends
                // early with a notice that no account is logged in.
                HashSet<string> nicksInEase = EaseTalk.Common.QnHelper.Detected.GetValidRosterClient();

                if (nicksInEase.Count == 0)
                {
                    MsgBox.Confirm("千牛客服未登录账号");
                    return;
                }

                // The API call is made directly, not awaited, so the menu thread waits for the
                // response.
                var res = DownLoginAccountApi.GetLoginAccounts(nicksInEase.ToArray());

                if (res.IsOk())
                {
                    StringBuilder sb = new StringBuilder();
                    // Data is read as pairs. Each key is a main account, and its value maps
                    // sub-account names to expiry times, printed one row each with tab-separated
                    // columns.
                    foreach (var item in res.Data)
                    {
                        sb.AppendLine(string.Format("主账号：{0}", item.Key));
                        sb.AppendLine("║子账号\t\t;到期时间");
                        foreach (var ditem in item.Value)
                        {
                            sb.AppendLine(string.Format("║{0}\t\t;{1}", ditem.Key, ditem.Value.xToString()));
                        }
                        sb.AppendLine();
                        sb.AppendLine();
                    }

                    MsgBox.Confirm(sb.ToString());
                }
                else
                {
                    MsgBox.Error("查看已登录账号的授权失败：" + res.Error);
                }
            }
            catch (Exception ex)
            {
                // Any exception is both logged and shown to the user, unlike the folder and update
                // handlers, which only log.
                Log.Exception(ex);
                MsgBox.Error(ex.Message);
            }
        }
        #endregion


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnLicenseClicked(object sender, EventArgs e)
        {
            ErenLib.Util.Nav("http://license-portal.example/License/License");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnContactClicked(object sender, EventArgs e)
        {
            // Params.SystemInfo is appended to the message, and the text is sent through
            // ChatDesk.SendText to the named chat contact.
            string word = string.Format("应急沟通\r\n \r\n以下是客户端信息，直接复制一并发给小林\r\n \r\n{0}", Params.SystemInfo);
            FenraTro.ChatDeskNs.ChatDesk.SendText("售后客服", word);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static async void OnLicenseInfoClicked(object sender, EventArgs e)
        {
            string[] nicks = EaseTalk.Common.QnHelper.Detected.GetValidRosterClientNicks();
            // GetLicense runs on a worker task so the menu thread stays free. After the await, the
            // result is formatted by LicenseHelper and shown with the caption passed to
            // MsgBox.Confirm.
            var res = await TaskEx.Run(() => GetLicenseApi.GetLicense(nicks));

            string info = LicenseHelper.GetLicenseInfomationStr(res);
            MsgBox.Confirm(info, "授权信息");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnOpenAppCatalogClicked(object sender, EventArgs e)
        {
            try
            {
                // As with the data folder, failures here are only logged.
                System.Diagnostics.Process.Start(PathEx.StartUpPathOfExe);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnUpdateClicked(object sender, EventArgs e)
        {
            try
            {
                // Update-check failures are only logged, with no message to the user.
                ClientUpdater.CheckUpdate();

            }
            catch (Exception ex)
            {

                Log.Exception(ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnNewFeatureClicked(object sender, EventArgs e)
        {
            // The id array selects which entry HelpManager shows.
            HelpManager.ShowLatest(new string[] { "866" });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnFirstStepClicked(object sender, EventArgs e)
        {
            HelpManager.ShowGuide(new string[] { "863" });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnClearLogClicked(object sender, EventArgs e)
        {
            Log.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnSettingClicked(object sender, EventArgs e)
        {
            ErenLib.Util.Nav("http://license-portal.example/License/License");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnCopyLogClicked(object sender, EventArgs e)
        {
            try
            {

                // The timestamp name, down to seconds, keeps copies made at different times from
                // overwriting each other on the desktop.
                string filename = BatTime.Now.ToString("yyyyMMdd-HHmmss");
                string toPath = string.Format(@"{0}\{1}.log", PathEx.DeskTopPath, filename);
                try
                {
                    // Adding the seller name is optional. If getting the assist window or its
                    // seller fails, the error is logged and the plain timestamp path is kept.
                    WndAssist wAssist = WndAssist.GetCurrentInstance();
                    if (wAssist != null)
                    {
                        toPath = string.Format(@"{0}\{1}_{2}.log", PathEx.DeskTopPath, wAssist.Desk.Seller.xToFilename(), filename);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                #region 添加其它信息
                // The process list is written into the log before copying, so it ends up inside
                // the copied file.
                Log.Info(GetRuningProcessInfo());
                #endregion

                // CopyTo reports failure as a non-empty string, which is turned into an exception
                // so it reaches the shared catch below.
                string res = Log.CopyTo(toPath);
                if (!string.IsNullOrEmpty(res))
                {
                    throw new Exception(res);
                }

                // Even with no error string, a missing output file is treated as failure.
                if (!File.Exists(toPath))
                {
                    throw new Exception("操作失败，未能生成最后输出的日志文件：" + toPath);
                }
            }
            catch (Exception ex)
            {
                // On any failure the user sees the message. Then the folder at
                // PathEx.ParentOfExePath and the log viewer are opened so the log can be fetched
                // by hand, and errors in this step are only logged.
                MsgBox.Error(ex.Message);
                try
                {
                    System.Diagnostics.Process.Start(PathEx.ParentOfExePath);
                    Log.Show();
                }
                catch (Exception ex2)
                {
                    Log.Exception(ex2);
                }
            }
        }


        /// <summary>
        /// 进程信息，方便查看软件冲突
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetRuningProcessInfo()
        {
            // Stays empty if building the list throws, so callers get an empty string rather than
            // an exception.
            string ss = "";
            try
            {
                DateTime writed = DateTime.Now;
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("正在运行的进程\r\nProcessName;\t\tMainWindowTitle;\t\tFileDescription;\t\tFileVersion");
                var allProcesses = System.Diagnostics.Process.GetProcesses();

                // Processes with these names are skipped. The set uses the default string
                // comparer, so the match is case-sensitive.
                HashSet<string> no = new HashSet<string>() { "idle", "System", "dwm","smss","RuntimeBroker","SearchUI", "SettingSyncHost" };
                foreach (var itemInfo2 in allProcesses.xSafeForEach())
                {
                    // A failure for one process skips only that process, and the loop goes on with
                    // the rest.
                    try
                    {
                        if (!no.Contains(itemInfo2.ProcessName))
                        {
                            System.Diagnostics.FileVersionInfo fv = null;
                            try
                            {
                                // MainModule can throw for processes this one may not inspect. The
                                // empty catch leaves fv null, and the ?. operators then print
                                // empty description and version columns instead of dropping the
                                // row.
                                fv = System.Diagnostics.FileVersionInfo.GetVersionInfo(itemInfo2.MainModule.FileName);
                            }
                            catch { }
                            sb.AppendLine(string.Format("{0};\t\t{1};\t\t{2};\t\t{3}", itemInfo2.ProcessName, itemInfo2.MainWindowTitle, fv?.FileDescription, fv?.FileVersion));
                        }
                    }
                    catch { }
                }
                // The time since writed is appended so the cost of the scan shows in the log.
                string time = writed.xElapse().TotalMilliseconds.ToString();
                sb.AppendLine(string.Format("记录进程耗时：{0}毫秒", time));
                ss = sb.ToString();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return ss;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnShowLogClicked(object sender, EventArgs e)
        {
            Log.Show();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnSystemInfoClicked(object sender, EventArgs e)
        {
            // Assembles CPU details and a list of screenshots into one text, which is only shown
            // in a confirm box.
            StringBuilder sb = new StringBuilder();
            sb.Append("CPU信息：");
            sb.AppendLine(Params.GetCPUInfoOfSplit());
            sb.Append("网卡信息：");
            sb.AppendLine("\r\n\r\n将会发送以下截图！\r\n 1.系统日志\r\n 2.最新日志\r\n 3.千牛聊天框");
            MsgBox.Confirm(sb.ToString());
        }
    }
}
