using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EaseTalk.Common;
using EaseTalk.Common.Db;
using EaseTalk.Common.TreeviewHelper;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Core;
using EaseTalkClientServerShare.Entity.Syn;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The local store (DbHelper over SQLite in the data folder beside the test binaries) and the
    /// tree store of the rule, shortcut and synonym catalogs (TreeDbAccessor). Every test works
    /// under its own new account, so tests sharing the one store do not meet.
    /// </summary>
    public class StoreTests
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
        public void HybridValuesUnderAMasterKeyAreReadBackWithoutNeighbouringMasters()
        {
            var acc = NewAccount("hybrid");
            HybridHelper.SaveWithMasterKey(acc, "chat", "draft", 1);
            HybridHelper.SaveWithMasterKey(acc, "chatx", "draft", 2);
            HybridHelper.SaveWithMasterKey(acc, "chat", "draft", 3);

            var all = HybridHelper.GetMultiWithMasterKey<int>(acc, "chat");
            Assert.Equal(new Dictionary<string, int> { ["draft"] = 3 }, all);
            Assert.Equal(2, HybridHelper.GetWithMasterKey(acc, "chatx", "draft", 0));
            Assert.Equal(-1, HybridHelper.GetWithMasterKey(acc, "chat", "none", -1));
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

        private static (TreeDbAccessor tda, EaseTalkTreeCatalog root) NewTree(string tag)
        {
            var acc = NewAccount(tag);
            var tda = new TreeDbAccessor(typeof(ShortcutCatalogEntity), typeof(ShortcutEntity), acc);
            return (tda, tda.CreateRootCatalog("root-" + acc));
        }

        private static ShortcutEntity Leaf(TreeDbAccessor tda, string title)
        {
            var s = EntityHelper.Create<ShortcutEntity>(tda.DbAccount);
            s.Title = title;
            return s;
        }

        private static string Titles(TreeDbAccessor tda, string parentId)
        {
            return string.Join(",", tda.ReadAllDescendantNodeFromDb(parentId).Select(n => n is ShortcutEntity s ? s.Title : ((EaseTalkTreeCatalog)n).Name));
        }

        [Fact]
        public void TreeNodesAreInsertedMovedAndDeletedInChainOrder()
        {
            var (tda, root) = NewTree("tree");
            var a = Leaf(tda, "a");
            var b = Leaf(tda, "b");
            var c = Leaf(tda, "c");
            tda.InsertNewNodeBetween(a, root.EntityId, null, null);
            tda.InsertNewNodeBetween(c, root.EntityId, a, null);
            tda.InsertNewNodeBetween(b, root.EntityId, a, c);
            Assert.Equal("a,b,c", Titles(tda, root.EntityId));

            var folder = (ShortcutCatalogEntity)EntityHelper.Create(typeof(ShortcutCatalogEntity), tda.DbAccount);
            folder.Name = "folder";
            tda.HandleNodeAppendAddRm(folder, root.EntityId);
            var movedA = tda.ReadNodeFromDbByEntityId(a.EntityId);
            tda.UpDate(movedA, folder.EntityId);
            tda.HandleNodeAppendAddRm(movedA, folder.EntityId);
            Assert.Equal("b,c,folder", Titles(tda, root.EntityId));
            Assert.Equal("a", Titles(tda, folder.EntityId));

            tda.DeleteNode(tda.ReadNodeFromDbByEntityId(c.EntityId));
            Assert.Equal("b,folder", Titles(tda, root.EntityId));
            tda.PopNodeFromTreeI(tda.ReadNodeFromDbByEntityId(folder.EntityId));
            Assert.Equal("b", Titles(tda, root.EntityId));
            Assert.Null(tda.ReadNodeFromDbByEntityId(a.EntityId));
        }

        [Fact]
        public void BrokenSiblingChainIsRelinkedWhenReadWithRepair()
        {
            var (tda, root) = NewTree("chain");
            var a = Leaf(tda, "a");
            var b = Leaf(tda, "b");
            var c = Leaf(tda, "c");
            foreach (var n in new[] { a, b, c }) n.ParentId = root.EntityId;
            // a -> b is intact, b has lost its NextId and c its PrevId: two runs, a-b and c.
            a.NextId = b.EntityId;
            b.PrevId = a.EntityId;
            DbHelper.SaveRecords(a, b, c);

            var sorted = tda.ReadAllDescendantNodeFromDb(root.EntityId, true, true);
            Assert.Equal(new[] { a.EntityId, b.EntityId, c.EntityId }, sorted.Select(n => n.EntityId));

            var saved = new[] { a, b, c }.Select(n => tda.ReadNodeFromDbByEntityId(n.EntityId)).ToArray();
            Assert.Null(saved[0].PrevId);
            Assert.Equal(c.EntityId, saved[1].NextId);
            Assert.Equal(b.EntityId, saved[2].PrevId);
            Assert.Null(saved[2].NextId);
        }

        [Fact]
        public void OrphanedNodesAreReattachedUnderTheirLivingParentOrTheRoot()
        {
            var (tda, root) = NewTree("orphan");
            var folder = (ShortcutCatalogEntity)EntityHelper.Create(typeof(ShortcutCatalogEntity), tda.DbAccount);
            folder.Name = "folder";
            tda.HandleNodeAppendAddRm(folder, root.EntityId);
            var lost = Leaf(tda, "lost");
            lost.ParentId = "no-such-parent";
            var deep = Leaf(tda, "deep");
            deep.ParentId = "gone-folder";
            var gone = (ShortcutCatalogEntity)EntityHelper.Create(typeof(ShortcutCatalogEntity), tda.DbAccount);
            gone.EntityId = "gone-folder";
            gone.Name = "gone";
            gone.ParentId = "gone-folder";
            DbHelper.SaveRecords(lost, deep, gone);

            tda.FixSortFuckOld();

            Assert.Equal("folder,gone,lost", Titles(tda, root.EntityId));
            Assert.Equal("deep", Titles(tda, "gone-folder"));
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
