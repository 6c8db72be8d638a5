/*
 * Reads and writes per-account option values stored as OptionEntity rows, with a process-wide
 * cache in front of the reads. GetF and GetM both go through Get, which checks the cache and, on a
 * miss, reads each candidate account's row and keeps the one with the newest ModifyTick,
 * deserializing its Value into T. SetOption serializes the value and saves it only when the text
 * changed, then drops both cached variants for that name and account so the next read goes back to
 * the database. A read can also write, because duplicate rows for one name are marked deleted
 * while being read.
 */
#define EaseTalkServer
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using EaseTalkClientServerShare.Entity;
using ErenLib.Collection;
using ErenLib.Extensions;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using ErenLib;

namespace EaseTalk
{
    class SynableOption
    {
        static class OptionCache
        {
            /// <summary>
            /// Shared by every caller for the life of the process; values are stored as object, so
            /// a read has to use a T compatible with the one that was inserted.
            /// </summary>
            static ErenLib.Collection.Cache<string, object> _cache = new ErenLib.Collection.Cache<string, object>(100, 500, null);
            static string CacheKey( string name, string account, bool isForMaster)
            {
                // The mode flag is part of the key, so the same option read through GetF and GetM
                // is cached separately; ("Font","acct",true) gives "Font|acct|True".
                return $"{name}|{account}|{isForMaster}";
            }

            static public bool TryGetValue<T>( string name, string account, bool isForMaster, out T value)
            {
                var retv = _cache.TryGetValue(CacheKey(name, account, isForMaster), out var obj);
                // On a miss value is default(T); on a hit the stored object is cast, which throws
                // if it was inserted under an incompatible type.
                value = retv ? (T)obj : default;
                return retv;
            }

            static public void Insert<T>( string name, string account, bool isForMaster, T value)
            {
                _cache[CacheKey( name, account, isForMaster)] = value;
            }

            static internal void RemoveRec( string name, string account)
            {
                // Both flag variants are removed because a write does not know whether later reads
                // come through GetF or GetM.
                var key = CacheKey(name, account, true);
                _cache.Remove(key);
                key = CacheKey(name, account, false);
                _cache.Remove(key);
            }
        }

        /// <summary>
        /// <see cref="EaseTalk.OptionValueDef"/>
        /// </summary>
        public static T GetF<T>(string propName, string account, T defaultValue, bool cache = true)
        {
            return Get(propName, account, defaultValue, false, cache);
        }

        public static T GetM<T>(string propName, string account, T defaultValue, bool cache = true)
        {
            return Get(propName, account, defaultValue, true, cache);
        }

        static T Get<T>(string propName, string account, T defaultValue, bool isForMaster, bool cache = true)
        {
            // A null or empty account skips every lookup and returns defaultValue as given.
            T dst = defaultValue;
            if (!string.IsNullOrEmpty(account))
            {
                if (cache)
                {
                    if (!OptionCache.TryGetValue(propName, account, isForMaster, out dst))
                    {
                        dst = ReadOneRecWithTimestamp<T>(propName, account, isForMaster, defaultValue);
                        // Only values different from the default are cached, and a null result is
                        // not cached either because dst?.Equals yields null. With default 0, a
                        // stored 5 is cached, while a stored 0 or a missing row is read from the
                        // database on every call.
                        if ((dst?.Equals(defaultValue) == false))
                            OptionCache.Insert(propName, account, isForMaster, dst);
                    }
                }
                else
                {
                    dst = ReadOneRecWithTimestamp<T>(propName, account, isForMaster, defaultValue);
                }
            }
            return dst;
        }

        /// <summary>
        /// 返回自动替换过账户 {选项对象 最后修改时间} 的意思是从几台不同机器保存的记录里选取时间最新的
        /// </summary>
        static T ReadOneRecWithTimestamp<T>(string name, string account, bool isForMaster, T defaultValue)
        {
            T dstValue = defaultValue;
            // For master reads only the account itself is searched; otherwise the derived accounts
            // are searched too.
            var dbAccounts = GetCandidateAccounts(account, isForMaster);
            OptionEntity latest = null;
            //理论上 选项 每种 账户记录 仅应该有一个  但保险起见 这里支持多个存在  
            foreach (var dbAccount in dbAccounts)
            {
                OptionEntity cur = ReadOneRec(dbAccount, name);
                // Strictly greater, so on equal ModifyTick the row found first keeps the win.
                if (cur != null && (latest == null || cur.ModifyTick > latest.ModifyTick))
                    latest = cur;
            }
            if (latest != null)
            {
                // latest.Value was written by SetOption through SerializeWithTypeName, which this
                // call reverses.
                dstValue = Util.DeserializeWithTypeName<T>(latest.Value);
            }
            return dstValue;
        }

        /// <param name="dbAccount">数据库账户</param>
        static OptionEntity ReadOneRec(string dbAccount, string name)
        {
            OptionEntity dst = null;
            var recsSql = DbHelper.Query<OptionEntity>(dbAccount, rec => rec.Name == name);
            if (!recsSql.xIsNullOrEmpty())
            {
                if (recsSql.Count == 1)
                {
                    dst = recsSql[0];
                }
                else
                {
                    // Several rows for one name: the newest is kept and the rest are flagged
                    // IsDeleted and written back in one transaction, so a later read finds a
                    // single row.
                    dst = GetNewestModifiedRec(recsSql);
                    // 选项记录应该只有1个 发现多个 移除多余的
                    recsSql.Remove(dst);
                    recsSql.ForEach(x => x.IsDeleted = true);
                    Log.Error($"{nameof(recsSql)} 出现数量 > 1 的情况:" + recsSql.SerializeWithTypeName() + "  将移除多出的记录",
                        $"{nameof(SetOption)}::{nameof(ReadOneRec)}", "");
                    DbHelper.UpdateWithTransaction(recsSql.ToArray());
                }
            }
            return dst;
        }

        static OptionEntity GetNewestModifiedRec( List<OptionEntity> recsSql)
        {
            // Precondition: the list is not empty, since recsSql[0] is read first. Ties keep the
            // earlier element, so ticks 5, 9, 9 select the second row.
            long maxTimestamp = recsSql[0].ModifyTick;
            OptionEntity dst = recsSql[0];
            recsSql.ForEach(a =>
            {
                if (a.ModifyTick > maxTimestamp)
                {
                    maxTimestamp = a.ModifyTick; 
                    dst = a;
                }
            });
            return dst;
        }

        /// <param name="account">账户。部分属性框与Master账户体系共用</param>
        /// <param name="name">属性名称</param>
        ///  <param name="value">若是引用类型 且要保存的值不是字符串 此引用类型任何时候都要支持 {实例 =&gt; bool 是否相等}</param>
        public static void SetOption<T>(string name, string account, T value)
        {
            // Looks only in the given account, not in the extra candidate accounts that a
            // non-master read checks.
            var selector = DbHelper.SelectOneRec<OptionEntity>(account, rec => rec.Name == name);
            if (selector == null)
            {
                // No row exists yet, so a new entity is created for the account and named; its
                // Value is filled below.
                selector = account.Create<OptionEntity>();
                selector.Name = name;
            }
            var toSave = value.SerializeWithTypeName();
            // The serialized text is compared, so saving an equal value causes no database write
            // and leaves the cache untouched.
            if (toSave != selector.Value)
            {
                selector.Value = toSave;
                DbHelper.Save(selector, true);
                OptionCache.RemoveRec(name, account);
            }
        }

        /// <param name="account">账户。<param name="isForMaster">true</param>会使用到蜂鸟账户的属性框架</param>
        static HashSet<string> GetCandidateAccounts( string account, bool isForMaster)
        {
            // The HashSet drops a derived account equal to one already present, so no account is
            // queried twice.
            var dbAccounts = new HashSet<string>() { account };
            if (!isForMaster)
            {
                dbAccounts.Add(account.GetQn());
                dbAccounts.Add(account.GetFbAccount());
            }
            return dbAccounts;
        }
    }
}
