/*
 * Runs the startup sequence and the shutdown cleanup. At startup it applies a pending user-data
 * reset, opens the log, and clears sync state if a full resync was requested. It then initialises
 * the client timestamp. On shutdown it logs out, closes the image helper and closes the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using ErenLib.Extensions;
using EaseTalk.Common;
using EaseTalk.Common.Db;
using EaseTalk.Net.Core;
using EaseTalk.QnOcr.Image2;
using EaseTalk.Tellevan;
using ErenLib;
using Newtonsoft.Json;
using EaseTalkClientServerShare.Entity;
using Microsoft.Win32;

namespace EaseTalk;

internal class AppLife
{
    public static void Current_Startup()
    {
        // The reset runs before the log exists. Its message is held and written once
        // PrepareLogFile has opened the log.
        var resetTip = ResetUserData();

        PrepareLogFile();

        if (!string.IsNullOrEmpty(resetTip)) Log.Info(resetTip);

        ResetSynTickIfNeed();
        ClientTimestamp.Init();
        RegisterAndRun();
        // Raising the binding trace level to Critical hides lower-severity WPF data-binding trace
        // messages.
        System.Diagnostics.PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Critical;
    }

    /// <summary>
    /// If the marker file exists, both data files are renamed to timestamped backups and the marker
    /// is deleted. It returns null when there is no marker, otherwise the collected rename report.
    /// </summary>
    static string ResetUserData()
    {
        string logMsg = null;
        try
        {
            var reset = PathEx.GetFileNameUnderExeDir("reset_userdata.txt");
            if (File.Exists(reset))
            {
                logMsg = "ResetUserData:";
                // The inner catch lets the marker still be deleted when a rename fails, so the
                // reset is not retried on every start.
                try
                {
                    var usr0 = PathEx.DataDir + "usrData.txt";
                    if (File.Exists(usr0))
                    {
                        var usr0Bak = PathEx.AppendBackupTime(usr0);
                        FileEx.ReName(usr0, usr0Bak);
                        logMsg += "\n" + Path.GetFileName(usr0) + " ReNamed to " + Path.GetFileName(usr0Bak);
                    }
                    var usr1 = PathEx.DataDir + "usrData_1.txt";
                    if (File.Exists(usr1))
                    {
                        var usr1Bak = PathEx.AppendBackupTime(usr1);
                        FileEx.ReName(usr1, usr1Bak);
                        logMsg += "\n" + Path.GetFileName(usr1) + " ReNamed to " + Path.GetFileName(usr1Bak);
                    }
                }
                catch{}
                File.Delete(reset);
            }
        }
        catch{}
        return logMsg;
    }

    static void ResetSynTickIfNeed()
    {
        if (Params.NeedReSynAllData)
        {
            try
            {
                DbSyner.SynParams.Reset();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            // The flag is cleared even when Reset throws, so a failed reset is not repeated on
            // later startups.
            Params.NeedReSynAllData = false;
        }
    }

    static void RegisterAndRun()
    {

    }

    public static void CloseAsyncLog(string from = "")
    {
        TellevanSyncReportAction.LogoutOnceAsync();
        Image2Helper.Close();
        Log.Close(from);
    }

    static void PrepareLogFile()
    {
        // The size argument works out to 2^23 = 8,388,608.
        Log.Initiate(PathEx.ParentOfExePath + @".\.log\" + PathEx.AmDebug + ".txt", false, (int)Math.Pow(2, 23), true);
        Log.WriteEnvironmentString(Params.SystemInfo);
    }
}
