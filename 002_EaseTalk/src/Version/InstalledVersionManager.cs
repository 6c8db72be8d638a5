using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ErenLib;
using ErenLib.Db.Sqlite;
using ErenLib.Extensions;

namespace EaseTalk.Version
{
    /// <summary>
    /// The client versions that ran on this machine and when each was installed, kept through
    /// PersistentParams. The first time recorded for a version stays.
    /// </summary>
    static class InstalledVersionManager
    {
        /// <summary>The version of this client, as the server API sends it.</summary>
        public const int CurrentVersion = 90503;

        private const string InstalledTimesKey = "InstalledVersionManager.InstalledTimes";

        /// <summary>Records the running version with the time its exe was written, which is when it was installed.</summary>
        public static void TryDealInstalled()
        {
            try
            {
                var exe = Assembly.GetEntryAssembly()?.Location;
                if (!string.IsNullOrEmpty(exe))
                {
                    Save(CurrentVersion, File.GetLastWriteTime(exe));
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>Records the version with the start time when it has no time yet.</summary>
        public static void SaveWhenStartUp(int version)
        {
            Save(version, BatTime.Now);
        }

        public static Dictionary<int, DateTime> GetInstalledTimes()
        {
            return PersistentParams.GetParam<Dictionary<int, DateTime>>(InstalledTimesKey) ?? new Dictionary<int, DateTime>();
        }

        private static void Save(int version, DateTime time)
        {
            var times = GetInstalledTimes();
            if (!times.ContainsKey(version))
            {
                times[version] = time;
                PersistentParams.TrySaveParam(InstalledTimesKey, times);
            }
        }
    }
}
