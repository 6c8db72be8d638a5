/*
 * Asks the server for a root id for a database account and a catalog type. DownRoot retries
 * GetDownRootId, which maps the catalog Type to a RootTypeEnum through GetRootType, wraps both in
 * an upload entity and sends it under the DownRoot API name. The first OK reply with a non-empty
 * id is returned.
 */
using System;
using EaseTalk.Net.Core;
using System.Runtime.CompilerServices;
using ErenLib;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Api;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity.Rule;

namespace EaseTalk.Net.Api
{
    class DownRootApi
    {
        #region 1.主要接口
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string DownRoot(Type catalogType, string dbAccount, int maxTry = 3)
        {
            string id = null;

            // Every failed attempt, the last one included, sleeps 500 ms; with maxTry 3 and no id,
            // the call makes three requests, waits about 1.5 s and returns null. Exceptions are
            // not caught.
            for (int i = 0; i < maxTry; i++)
            {
                var resp = GetDownRootId(catalogType, dbAccount);

                if (resp.IsOk() && !string.IsNullOrEmpty(resp.Data))
                {
                    id = resp.Data;
                    break;
                }
                else
                {
                    System.Threading.Thread.Sleep(500);
                }
            }
            
            return id;
        }
        #endregion

        #region 2.内部方法
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DownloadEntity<string> GetDownRootId(Type catalogType, string dbAccount)
        {
            var ent = new DownRootIdUploadEntity()
            {
                DbAccount = dbAccount,
                RootType = GetRootType(catalogType)
            };

            return NetApiCaller.TransferData<DownRootIdUploadEntity, string>(ApiNameEnum.DownRoot, ent, 5000, 1, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static RootTypeEnum GetRootType(Type t)
        {
            // Only the four catalog types below map to a value; any other Type leaves rt at 0,
            // which the assert checks against.
            RootTypeEnum rt = 0;
            if (t == typeof(RobotRuleCatalogEntity))
            {
                rt = RootTypeEnum.RuleCatalog;
            }
            else if (t == typeof(ShortcutCatalogEntity))
            {
                rt = RootTypeEnum.Shortcut;
            }
            else if (t == typeof(SynonymCatalogEntity))
            {
                rt = RootTypeEnum.Synonym;
            }
            else if (t == typeof(RobotRuleCatalogEntityV2))
            {
                rt = RootTypeEnum.RuleCatalogV2;
            }
            Util.Assert(rt != 0);

            return rt;
        }
        #endregion
    }
}
