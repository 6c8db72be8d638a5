// Stand-in for the maker's ErenLib (not to be had): small settings kept across runs, each value
// stored as JSON (with type names) under its key in PathEx.DataDir + "PersistentParams.json".
using System;
using System.Collections.Generic;
using System.IO;
using ErenLib.Extensions;
using Newtonsoft.Json;

namespace ErenLib.Db.Sqlite
{
    public static class PersistentParams
    {
        private static readonly object _lock = new object();
        private static Dictionary<string, string> _dict;

        private static string FileName => PathEx.DataDir + "PersistentParams.json";

        public static T GetParam<T>(string key, T defaultValue = default(T))
        {
            lock (_lock)
            {
                return Load().TryGetValue(key, out var json) ? Util.DeserializeWithTypeName<T>(json) : defaultValue;
            }
        }

        public static bool TrySaveParam<T>(string key, T value)
        {
            try
            {
                lock (_lock)
                {
                    Load()[key] = Util.SerializeWithTypeName(value);
                    File.WriteAllText(FileName, JsonConvert.SerializeObject(_dict));
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return false;
            }
        }

        public static T GetParam2Key<T>(string key1, string key2, T defaultValue = default(T))
        {
            return GetParam(key1 + "|" + key2, defaultValue);
        }

        public static bool TrySaveParam2Key<T>(string key1, string key2, T value)
        {
            return TrySaveParam(key1 + "|" + key2, value);
        }

        private static Dictionary<string, string> Load()
        {
            if (_dict == null)
            {
                _dict = File.Exists(FileName)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FileName)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
            }
            return _dict;
        }
    }
}
