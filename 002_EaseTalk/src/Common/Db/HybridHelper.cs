/*
 * Stores typed values per account as rows of HybridEntity, keyed by a string and holding text
 * serialized with its type name. Save looks up the row by exact key and creates it if missing; Get
 * deserializes the stored text or returns the caller's default. The master-key variants join a
 * group name and a key with the linker. This lets GetMultiWithMasterKey fetch every row of one
 * group by prefix and rebuild the plain keys.
 */
using EaseTalkClientServerShare.Entity;
using ErenLib;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EaseTalk.Common.Db
{
    /// <summary>
    /// Key 和 Value 使用 #-# 作为 Linker，因此 Value 要使用时不能使用该 Linker，同时读取器写入器也默认已经替换掉可能本身就意外存在的 #-#
    /// KeyMasterStr 禁止包含 #-#
    /// </summary>
    internal class HybridHelper
    {
        const string _keyLinkerStr = "#-#";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Save<T>(string dbAccount, string key, T value)
        {
            var existEntity = DbHelper.Single<HybridEntity>(dbAccount, (a) => a.Key == key, true);
            var serialize = Util.SerializeWithTypeName(value);
            if (existEntity == null)
            {
                existEntity = EntityHelper.Create<HybridEntity>(dbAccount);
                existEntity.Key = key;
                existEntity.Value = serialize;
                DbHelper.UpdateOrInsert(existEntity, true);
            }
            else
            {
                // Only changed serialized text is written back, so saving an equal value does no
                // update.
                if (existEntity.Value != serialize)
                {
                    existEntity.Value = serialize;
                    DbHelper.UpdateOrInsert(existEntity, true);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveWithMasterKey<T>(string dbAccount, string keyMasterStr, string key, T value)
        {
            Save(dbAccount, buildKey(keyMasterStr, key), value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T Get<T>(string dbAccount, string key, T defaultValue = default(T))
        {
            // With no matching row, defaultValue is returned as given and nothing is deserialized.
            T res = defaultValue;

            var existEntity = DbHelper.Single<HybridEntity>(dbAccount, (a) => a.Key == key, true);
            if (existEntity != null)
            {
                res = Util.DeserializeWithTypeName<T>(existEntity.Value);
            }

            return res;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T GetWithMasterKey<T>(string dbAccount, string keyMasterStr, string key, T defaultValue = default(T))
        {
            return Get(dbAccount, buildKey(keyMasterStr, key), defaultValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<string, T> GetMultiWithMasterKey<T>(string dbAccount, string keyMasterStr)
        {
            Dictionary<string, T> res = new Dictionary<string, T>();
            // The linker is appended so that group "ab" is not matched when reading group "a". For
            // example, master "cfg" gives the prefix "cfg#-#" of length 6, and the stored key
            // "cfg#-#size" becomes "size".
            keyMasterStr = keyMasterStr + _keyLinkerStr;
            var len = keyMasterStr.Length;
            var prefixExist = DbHelper.GetAll<HybridEntity>(dbAccount, h => h.Key.StartsWith(keyMasterStr), true);
            foreach (var tHybridEntity in prefixExist)
            {
                var key = tHybridEntity.Key.Substring(len);
                // The indexer is used rather than Add, so an equal stripped key overwrites the
                // earlier entry instead of throwing.
                res[key] = Util.DeserializeWithTypeName<T>(tHybridEntity.Value);
            }
            return res;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string buildKey(string keyMasterStr, string key) => keyMasterStr + _keyLinkerStr + key;
    }
}
