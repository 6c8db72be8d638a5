using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EaseTalk.Common;
using EaseTalk.Common.Db;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Syn;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The local store (DbHelper over SQLite in the data folder beside the test binaries). Every
    /// test works under its own new account, so tests sharing the one store do not meet.
    /// </summary>
    public partial class StoreTests
    {
        private static string NewAccount(string tag) => "store-" + tag + "-" + Guid.NewGuid().ToString("N");

        [Fact]
        public void SavedRecordReadsBackAndDeleteLeavesATombstone()
        {
            var acc = NewAccount("db");
            var events = new List<DbRecordChangedEventArgs>();
            EventHandler<DbRecordChangedEventArgs> onChanged = (s, e) => { if (e.Entity.DbAccount == acc) events.Add(e); };
            DbHelper.EvSaveRecord += onChanged;
            try
            {
                var opt = EntityHelper.Create<OptionEntity>(acc);
                opt.Name = "font";
                opt.Value = "12";
                DbHelper.SaveOneRecord(opt);
                opt.Value = "14";
                DbHelper.SaveOneRecord(opt);

                var back = DbHelper.FindFirstById<OptionEntity>(opt.EntityId, acc);
                Assert.Equal("14", back.Value);
                Assert.Single(DbHelper.Query<OptionEntity>(acc, o => o.Name == "font"));
                Assert.Equal(1, DbHelper.GetCurrentMaxRowId(acc));

                DbHelper.DeleteRecords(new[] { back });
                Assert.Null(DbHelper.FindFirstById<OptionEntity>(opt.EntityId, acc));
                Assert.Equal(0, DbHelper.GetCurrentMaxRowId(acc));
                var tomb = DbHelper.FindFirstById<OptionEntity>(opt.EntityId, acc, false);
                Assert.True(tomb.IsDeleted);
                Assert.True(tomb.ModifyTick > opt.ModifyTick);

                // The SQLite file holds the tombstone too.
                var row = ((List<object>)DbHelper.Db.ReadTable(typeof(OptionEntity))).Cast<OptionEntity>().Single(o => o.EntityId == opt.EntityId);
                Assert.True(row.IsDeleted);
                Assert.Equal(tomb.ModifyTick, row.ModifyTick);
            }
            finally
            {
                DbHelper.EvSaveRecord -= onChanged;
            }

            Assert.Equal(new[] { EntityChangedType.New, EntityChangedType.Modify, EntityChangedType.Delete }, events.Select(e => e.ChangedType).ToArray());
            Assert.Equal("12", ((OptionEntity)events[1].PreState).Value);
        }

        [Fact]
        public void AllRecordsOfATypeHonourTheDeletedFlag()
        {
            var acc = NewAccount("all");
            var live = EntityHelper.Create<OptionEntity>(acc);
            var gone = EntityHelper.Create<OptionEntity>(acc);
            gone.IsDeleted = true;
            DbHelper.SaveRecords(live, gone);

            var withoutDeleted = DbHelper.GetAllRecord<OptionEntity>(true).Where(e => e.DbAccount == acc).ToList();
            var withDeleted = DbHelper.GetAllRecord<OptionEntity>(false).Where(e => e.DbAccount == acc).ToList();
            Assert.Equal(new[] { live.EntityId }, withoutDeleted.Select(e => e.EntityId));
            Assert.Equal(2, withDeleted.Count);
        }

        [Fact]
        public void OptionIsReadFromTheNewestOfTheRelatedAccounts()
        {
            var main = NewAccount("opt");
            var sub = main + ":agent";
            SynableOption.SetOption("AutoSend", main, 1);
            SynableOption.SetOption("AutoSend", sub, 2);
            Assert.Equal(2, SynableOption.GetF("AutoSend", sub, 0));

            SynableOption.SetOption("AutoSend", main, 3);
            Assert.Equal(3, SynableOption.GetF("AutoSend", sub, 0, false));
            // A master read looks at the account itself only.
            Assert.Equal(2, SynableOption.GetM("AutoSend", sub, 0));
            Assert.Equal(7, SynableOption.GetF("Unset", sub, 7));
        }

        [Fact]
        public void SyncStateComesFromServerPermitThenTimestampThenUndeletedCount()
        {
            var logic = typeof(SynStateChecker).GetMethod("SynCheckLogic", BindingFlags.NonPublic | BindingFlags.Static);
            var up = new SynCheckUploadEntity { DbAccount = "a", MaxDbAccountServerSynTime = 100, ClientUnDeleteCount = 5 };
            Func<bool, long, int, SynCheckEnum> check = (allowed, serverTick, serverCount) => (SynCheckEnum)logic.Invoke(null, new object[]
            {
                new SynCheckDownloadEntity { DbAccount = "a", IsServerAllowSynCheck = allowed, MaxDbAccountServerTimestamp = serverTick, UnDeleteRecordCount = serverCount },
                up
            });

            Assert.Equal(SynCheckEnum.Ok, check(true, 100, 5));
            Assert.Equal(SynCheckEnum.Ok, check(true, 90, 5));
            Assert.Equal(SynCheckEnum.UnDeleteCountMismath, check(true, 100, 6));
            Assert.Equal(SynCheckEnum.TimestampMismatch, check(true, 101, 5));
            Assert.Equal(SynCheckEnum.ServerBanSynCheck, check(false, 101, 6));
        }
    }
}
