using System.Linq;
using EaseTalk.Common;
using EaseTalk.Common.TreeviewHelper;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Core;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>The tree store of the rule, shortcut and synonym catalogs (TreeDbAccessor).</summary>
    public partial class StoreTests
    {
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
    }
}
