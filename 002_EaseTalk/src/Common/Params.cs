using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using ErenLib.Db.Sqlite;
using ErenLib.Extensions;

namespace EaseTalk.Common
{
    /// <summary>
    /// The program's settings. Server addresses come from the exe's App.config appSettings; the
    /// rest is kept across runs through PersistentParams. Option sections of other areas
    /// (Params.Memo, Params.Hedui, ...) live in their own files of this partial class.
    /// </summary>
    public static partial class Params
    {
        /// <summary>The product server as host:port.</summary>
        public static string Server { get; set; } = ConfigurationManager.AppSettings["Server"];

        /// <summary>The product server (host:port) for the calls that must reach the real one.</summary>
        public static string RealServer { get; set; } = ConfigurationManager.AppSettings["RealServer"];

        /// <summary>The Taobao TOP gateway URL.</summary>
        public static string TopServerUrl { get; set; } = ConfigurationManager.AppSettings["TopServerUrl"];

        public static string HelpRoot { get; set; } = ConfigurationManager.AppSettings["HelpRoot"];

        public const string ItemUrlPrefix = "https://item.taobao.com/item.htm?id=";

        public static readonly DateTime AppStartTime = DateTime.Now;

        public static bool IsAppClosing;

        public static bool IsTest = false;

        public static string TestSeller = null;

        public static string ClientIp { get; set; }

        /// <summary>Runs the static initialisers; the settings are read when first used.</summary>
        public static void Init() { }

        /// <summary>A fixed id of this install, made on the first run.</summary>
        public static string InstanceGuid
        {
            get
            {
                var id = PersistentParams.GetParam<string>("Params.InstanceGuid");
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString("N");
                    PersistentParams.TrySaveParam("Params.InstanceGuid", id);
                }
                return id;
            }
        }

        /// <summary>The machine's id: the MD5 of its CPU and system description.</summary>
        public static string PcId
        {
            get
            {
                using (var md5 = MD5.Create())
                {
                    var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(GetCPUInfoOfSplit()));
                    return BitConverter.ToString(hash).Replace("-", "");
                }
            }
        }

        public static string GetCPUInfoOfSplit()
        {
            return string.Join("|", Environment.MachineName, Environment.ProcessorCount, Environment.Is64BitOperatingSystem ? "x64" : "x86",
                Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER"));
        }

        public static string SystemInfo
        {
            get
            {
                return $"OS: {Environment.OSVersion}; CLR: {Environment.Version}; 64bit: {Environment.Is64BitOperatingSystem}; "
                    + $"CPU: {GetCPUInfoOfSplit()}; PcId: {PcId}; InstanceGuid: {InstanceGuid}; Exe: {PathEx.StartUpPathOfExe}";
            }
        }

        public static bool NeedClearDb
        {
            get { return PersistentParams.GetParam("Params.NeedClearDb", false); }
            set { PersistentParams.TrySaveParam("Params.NeedClearDb", value); }
        }

        public static bool NeedReSynAllData
        {
            get { return PersistentParams.GetParam("Params.NeedReSynAllData", false); }
            set { PersistentParams.TrySaveParam("Params.NeedReSynAllData", value); }
        }

        public static bool HadUploadImageOnce
        {
            get { return PersistentParams.GetParam("Params.HadUploadImageOnce", false); }
            set { PersistentParams.TrySaveParam("Params.HadUploadImageOnce", value); }
        }

        public static bool HadCleardQnUpdateBanOnce
        {
            get { return PersistentParams.GetParam("Params.HadCleardQnUpdateBanOnce", false); }
            set { PersistentParams.TrySaveParam("Params.HadCleardQnUpdateBanOnce", value); }
        }

        public static DateTime LatesetInstallAlipayTime
        {
            get { return PersistentParams.GetParam("Params.LatesetInstallAlipayTime", DateTime.MinValue); }
            set { PersistentParams.TrySaveParam("Params.LatesetInstallAlipayTime", value); }
        }

        public const bool IsShowGoodsKnowledgeWhenBuyerTalkItDefault = true;

        public static bool IsShowGoodsKnowledgeWhenBuyerTalkIt
        {
            get { return PersistentParams.GetParam("Params.IsShowGoodsKnowledgeWhenBuyerTalkIt", IsShowGoodsKnowledgeWhenBuyerTalkItDefault); }
            set { PersistentParams.TrySaveParam("Params.IsShowGoodsKnowledgeWhenBuyerTalkIt", value); }
        }

        /// <summary>True the first time a main nick logs in on this install.</summary>
        public static bool IsFirstLogin(string mainNick)
        {
            var first = !PersistentParams.GetParam2Key("Params.HadLogin", mainNick, false);
            if (first) PersistentParams.TrySaveParam2Key("Params.HadLogin", mainNick, true);
            return first;
        }

        /// <summary>No install here runs against the faked server of the GuiYang site.</summary>
        public static bool IsGuiYang()
        {
            return false;
        }

        /// <summary>UTC ticks of the last time records of the account were loaded from the local store.</summary>
        public static long GetLastRecordTickGmt(string dbAccount)
        {
            return PersistentParams.GetParam2Key("Params.LastRecordTickGmt", dbAccount, 0L);
        }

        public static void UpdateLastRecordTickGmt(string dbAccount)
        {
            PersistentParams.TrySaveParam2Key("Params.LastRecordTickGmt", dbAccount, BatTime.NowUtcTicks);
        }

        /// <summary>The server tick (UTC) of the account's last sync, as the syncer keeps it.</summary>
        public static long GetLastSynTickGmt(string dbAccount)
        {
            return Db.DbSyner.SynParams.GetLastSynTime(dbAccount);
        }

        public enum ChatRecordFetchMethodEnum
        {
            ToWndText,
            Ocr,
            Copy
        }

        public static partial class Robot
        {
            public static ChatRecordFetchMethodEnum ChatRecordFetchMethod
            {
                get { return PersistentParams.GetParam("Params.Robot.ChatRecordFetchMethod", ChatRecordFetchMethodEnum.Ocr); }
                set { PersistentParams.TrySaveParam("Params.Robot.ChatRecordFetchMethod", value); }
            }
        }
    }
}
