/*
 * Moves every BuyerNoteEntity stored under four fixed accounts onto "Guke0002" and saves them. The
 * account list is set, and sync readiness turned off, before any record is loaded or saved.
 */
using System.Linq;
using ErenLib;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.BuyerNote;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.Db;
using Newtonsoft.Json;

namespace EaseTalk;

internal class UserDataRepair
{
    public static void RepiarGuke0002BuyerNote()
    {
        AccountHelper.TestAddedDbAccount = [
            "Guke0002",
            "Guke0001",
            "Guke0012",
            "Guke0011"
        ];
        DbSyner.IsSynReady = false;
        foreach (var dbAccount in AccountHelper.TestAddedDbAccount)
        {
            var entityList = DbHelper.FindAll<BuyerNoteEntity>(dbAccount, null, true);
            foreach (var e in entityList)
            {
                // Records already under "Guke0002" are saved again unchanged.
                e.DbAccount = "Guke0002";
            }
            var entities = entityList.ToArray();
            DbHelper.Save(entities);
        }
    }
}
