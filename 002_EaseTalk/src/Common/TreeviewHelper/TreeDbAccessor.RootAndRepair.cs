/*
 * Configures the accessor with a catalog type, a leaf type and an account, resolves the root
 * catalog lazily, and keeps only one root. The root is found in the local database by a marker
 * Name, or else created from an id the server returns. Among duplicate roots one is chosen by
 * ModifyTick, and the others are soft-deleted with their subtrees. The shortcut routines find
 * duplicate leaves by a key built from their fields, unlink and soft-delete them, and merge
 * same-named sibling catalogs. The FixSortFuck routines reattach nodes that Root cannot reach,
 * under their own reachable parent or else under Root, and reorder the chains beneath them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ErenLib;
using ErenLib.Extensions;
using System.Runtime.CompilerServices;
using EaseTalk.Common.TreeviewHelper;
using EaseTalkClientServerShare.Entity.Core;
using EaseTalkClientServerShare.Entity;


using EaseTalk.Net.Api;
using EaseTalk.AssistWindow.Widget.Right.ShortCut;



namespace EaseTalk.Common.TreeviewHelper
{
    /// <summary>
    /// 针对本项目按照双链机制进行数据读写封装貌似也可以写成一个通用base类，但是难度有一些大，需要重写updatetime查找
    /// </summary>
    public partial class TreeDbAccessor
    {
        public string DbAccount { get; private set; }
        /// <summary>
        /// Catalogs and leaves are stored per type. Most queries run once for each of the two types
        /// and match types exactly.
        /// </summary>
        private Type _catalogType;
        private Type _leafType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TreeDbAccessor(Type catalogType, Type leafType, string dbAccount)
        {
            _sortFuck = true;
            _catalogType = catalogType;
            _leafType = leafType;
            DbAccount = dbAccount;
        }


        /// <summary>
        /// Cached after first access. Only the Root getter assigns it.
        /// </summary>
        EaseTalkTreeNode _root;
        public EaseTalkTreeNode Root
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Looks in the local database first, then asks the server. An assertion fails if
                // neither gives a root.
                if (_root == null)
                {
                    _root = ReadRootFromDb();
                    if (_root == null)
                    {
                        Log.Info("通过本地数据库读取根节点失败，尝试新建" + _catalogType.GetType().Name);
                        _root = DownRootFromServerAndSave();
                    }
                    Util.Assert(_root != null, "通过网络下载"+_catalogType.GetType().Name+"失败，请重查",nameof(Common));
                }
                return _root;
            }
        }

        /// <summary>
        /// Name value that marks a catalog as a root. ReadRootFromDb and DeleteRootOtherThan select
        /// roots by comparing Name with it.
        /// </summary>
        private const string RootCatalogHeader = "Root!@#$Catalog$%&Header*&()";



        /// <summary>
        /// 根据业务需求创建不同的根节点
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EaseTalkTreeCatalog CreateRootCatalog(string entityid)
        {
            // The root is an ordinary catalog that differs only by the marker name.
            // DownRootFromServerAndSave passes the id the server returned.
            EaseTalkTreeCatalog root = EntityHelper.Create(_catalogType, DbAccount) as EaseTalkTreeCatalog;
            root.Name = RootCatalogHeader;
            root.EntityId = entityid;
            AddNewNodeToDb(root);
            return root;
        }


     
        [MethodImpl(MethodImplOptions.NoInlining)]
        EaseTalkTreeNode DownRootFromServerAndSave()
        {
            EaseTalkTreeNode root = null;
      
                //服务器没有用户数据，尝试下载默认数据
               var  catalogid = DownRootApi.DownRoot(_catalogType, DbAccount);
                // An empty answer leaves root null, and the assertion below fails.
                if (!string.IsNullOrEmpty(catalogid))
                {
                Log.Info("服务器返回默认根节点" + catalogid + "新建默认" + _catalogType.GetType().Name);
                    root = CreateRootCatalog(catalogid);
                }
      
                Util.Assert(root != null, "仍然下载失败，请重查",nameof(Common));
            return root;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        EaseTalkTreeNode CreateRootCatalog()
        {
            // Same as the overload above, but keeps whatever EntityId EntityHelper.Create
            // assigned.
            EaseTalkTreeCatalog root = EntityHelper.Create(_catalogType, DbAccount) as EaseTalkTreeCatalog;
            root.Name = RootCatalogHeader;
            AddNewNodeToDb(root);
            return root;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        EaseTalkTreeNode ReadRootFromDb()
        {
            // A count of 0 returns null, so the getter falls back to the server. With more than
            // one, the newest is chosen, and the rest are not deleted here.
            List<EaseTalkTreeNode> nlist = DbHelper.GetDateList<EaseTalkTreeNode>(_catalogType, DbAccount, a => (a as EaseTalkTreeCatalog).Name == RootCatalogHeader);
            EaseTalkTreeNode root = null;
            int count = nlist.xCount();
            if (count == 1)
            {
                root = nlist[0];
            }
            else if (count > 1)
            {
                Log.Error("本地存储了多个根节点，使用最新的然后清除其他根节点", nameof(Common));
                root = GetLatestRootByTick(nlist);
            }
            return root;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        EaseTalkTreeNode GetLatestRootByTick(List<EaseTalkTreeNode> list)
        {
            // Because the comparison is strict (>), the earliest of equal ticks wins: ticks [5, 9,
            // 9] return the second entry.
            EaseTalkTreeNode root = list[0];
            foreach (var e in list)
            {
                if (e.ModifyTick > root.ModifyTick)
                {
                    root = e;
                }
            }
            return root;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteRootOtherThan(string rootid)
        {
            // Soft-deletes every marker-named catalog other than rootid, together with all of
            // their descendants, in one save. The assertion requires exactly one match for rootid.
            // The HashSet adds each descendant only once.
            List<EaseTalkTreeNode> nlist = DbHelper.GetDateList<EaseTalkTreeNode>(_catalogType, DbAccount, a => (a as EaseTalkTreeCatalog).Name == RootCatalogHeader);
            if (nlist.Count > 1)
            {
                List<EaseTalkTreeNode> modified = new List<EaseTalkTreeNode>();
                foreach (var n in nlist)
                {
                    if (n.EntityId != rootid)
                    {
                        modified.Add(n);
                        n.IsDeleted = true;
                    }
                }
                Util.Assert(modified.Count == nlist.Count - 1,"物理根节点数据异常",nameof(Common));
                HashSet<EaseTalkTreeNode> relateNodeToDelete = new HashSet<EaseTalkTreeNode>();
                foreach (var e in modified)
                {
                    var nodeToDelete = ReadAllDescendantNodesFromDb(e.EntityId, false);
                    foreach (var v in nodeToDelete)
                    {
                        v.IsDeleted = true;
                    }
                    relateNodeToDelete.xAddRange(nodeToDelete);
                }
                modified.AddRange(relateNodeToDelete);
                Log.Info($"删除重复的{modified.Count}根节点，以及它们的{_catalogType.GetType().Name}子节点");
                EaseTalkEntityBase[] arr = modified.ToArray();
                DbHelper.SaveEntitiesToSql(arr);
            }
        }


        #region 快捷功能函数
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<EaseTalkTreeNode> ReadAllShortCuts()
        {
            // Only leaves reachable from Root are counted, and the full tree is loaded to find
            // them.
            return ReadAllNodesFromRoot().Where(a => NodeIsLeaf(a)).ToList();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<ShortcutEntity> ReadAllValidAndUniqueShortcutsFromDb()
        {
            // Returns the shortcuts to discard, not the ones kept. For each conflict key, the
            // shortcut with more ancestors is kept and every other one is returned. At equal
            // depth, the first one seen is kept. For example, with the same key at depths 1 and 3,
            // the depth-1 entry is returned.
            var copy = ReadAllShortCuts().Select(a => a as ShortcutEntity).ToList();
            List<ShortcutEntity> delete = new List<ShortcutEntity>();
            Dictionary<string, ShortcutEntity> map = new Dictionary<string, ShortcutEntity>();
            foreach (var e in copy)
            {
                string key = GetConflictKey(e);
                if (map.ContainsKey(key))
                {
                    int oldPathAmount = GetPathAmount(map[key]);
                    int newPathAmount = GetPathAmount(e);
                    if (newPathAmount > oldPathAmount)
                    {
                        delete.Add(map[key]);
                        map[key] = e;
                    }
                    else
                    {
                        delete.Add(e);
                    }
                }
                else
                {
                    map[key] = e;
                }
            }
            return delete;
        }
        int GetPathAmount(ShortcutEntity n)
        {
            // Counts ancestors excluding the shortcut itself and the topmost node: a shortcut
            // directly under Root gives 0, and one inside a single catalog gives 1.
            return ReadAncestorList(n, false, false).Count;
        }
        string GetConflictKey(ShortcutEntity n)
        {
            // Two shortcuts conflict only when their account, image name, text, title and deleted
            // flag give the same combined string.
            List<string> li = new List<string>() { n.DbAccount, n.ImageName, n.Text, n.Title, n.IsDeleted.ToString() };
            return li.xToString("");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string CountShortcut()
        {
            // Removes duplicate shortcuts first, then merges same-named catalogs, and reports both
            // counts as text.
            List<ShortcutEntity> delete = ReadAllValidAndUniqueShortcutsFromDb();
            RemoveFromChain(delete);
            int shortcutCatalog = CountShortcutCatalog();
            return $"有{delete.Count}个bad快捷方式，{shortcutCatalog} 个快捷方式目录";
        }

        internal bool CheckDeleteShortCut(CtlShortcut sc, string copyer, bool isdelete)
        {
            var isValid = false;
            // Nothing changes unless duplicates exist and the user confirms the dialog. Catalog
            // merging also runs only in that case. Returns true only when cleanup ran.
            var toDelete = ReadAllValidAndUniqueShortcutsFromDb();
            if (toDelete.Count > 0)
            {
                if (CheckMsg(sc, copyer, isdelete, toDelete.Count))
                {
                    RemoveFromChain(toDelete);
                    CountShortcutCatalog();
                    isValid = true;
                }
            }
            return isValid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        int CountShortcutCatalog()
        {
            // Walks the whole catalog tree from Root, merging and counting same-named siblings.
            return CountShortcutCatalog(Root.EntityId);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        int CountShortcutCatalog(string parent)
        {
            int ret = 0;
            // Children are read once, before any merging. Names are compared after Trim, so "A"
            // and "A " merge into the first one seen. Each merge adds 1, plus the count from each
            // catalog's subtree.
            var allCatalogs = ReadChildCatalogsFromDb(parent).Select(a => a as ShortcutCatalogEntity).ToList();
            Dictionary<string, ShortcutCatalogEntity> sameNamePath = new Dictionary<string, ShortcutCatalogEntity>();
            foreach (var sce in allCatalogs)
            {
                var key = sce.Name.Trim();
                if (sameNamePath.ContainsKey(key))
                {
                    CombineSameNamePath(sameNamePath[key], sce);
                    ret++;
                }
                else
                {
                    sameNamePath[key] = sce;
                }
                // Recursion also runs on a catalog that was just merged away. Its children have
                // already moved, so it finds none.
                ret += CountShortcutCatalog(sce.EntityId);
            }
            return ret;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void CombineSameNamePath(ShortcutCatalogEntity big, ShortcutCatalogEntity little)
        {
            // Moves little's children, in chain order, to the end of big's chain. big's current
            // last child is linked to little's first child, and every child is re-parented to big.
            // little is then unlinked from its siblings and soft-deleted, and all changes go out
            // in one save.
            var modifiedSet = new HashSet<EaseTalkTreeNode>();
            var children = ReadAllDescendantNodeFromDb(little.EntityId, true);
            if (children.Count > 0)
            {
                var neighbor = ReadLastChild(big.EntityId);
                if (neighbor != null)
                {
                    var laterChild = children[0];
                    neighbor.NextId = laterChild.EntityId;
                    laterChild.PrevId = neighbor.EntityId;
                    modifiedSet.Add(neighbor);
                    modifiedSet.Add(laterChild);
                }
                foreach (var c in children)
                {
                    c.ParentId = big.EntityId;
                    modifiedSet.Add(c);
                }
            }
            RemoveFromChain(little, modifiedSet);
            if (modifiedSet.Count > 0)
            {
                EaseTalkEntityBase[] arr = modifiedSet.ToArray();
                DbHelper.SaveEntitiesToSql(arr);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void RemoveFromChain(List<ShortcutEntity> nlist)
        {
            // Unlinks and soft-deletes each shortcut, collecting every touched node so each is
            // saved once.
            var modifiedSet = new HashSet<EaseTalkTreeNode>();
            foreach (var e in nlist)
            {
                RemoveFromChain(e, modifiedSet);
            }
            if (modifiedSet.Count > 0)
            {
                EaseTalkEntityBase[] arr = modifiedSet.ToArray();
                DbHelper.SaveEntitiesToSql(arr);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void RemoveFromChain(EaseTalkTreeNode cur, HashSet<EaseTalkTreeNode> modifiedSet)
        {
            // The neighbours are read fresh from the database on each call.
            var prev = ReadNodeFromDbByEntityId(cur.PrevId);
            var next = ReadNodeFromDbByEntityId(cur.NextId);
            // With both neighbours present, they are joined. With one, that neighbour becomes the
            // end of the chain. With none, only cur changes.
            if (prev != null && next != null)
            { 
                prev.NextId = next.EntityId;
                next.PrevId = prev.EntityId;
                modifiedSet.Add(prev);
                modifiedSet.Add(next);
            }
            else if (prev != null)
            {
                prev.NextId = null;
                modifiedSet.Add(prev);
            }
            else if (next != null)
            {
                next.PrevId = null;
                modifiedSet.Add(next);
            }
            cur.IsDeleted = true;
            modifiedSet.Add(cur);
        }





        [MethodImpl(MethodImplOptions.NoInlining)]
        bool CheckMsg(CtlShortcut sc, string copyer, bool isdelete, int count)
        {
            // isdelete picks which verb the message uses. The dialog result decides whether
            // cleanup goes ahead.
            string msg = string.Format("发现 {0} {1} 的 {2} 个错误或重复快捷方式。请备份/整理"
                , copyer, (isdelete ? "剽窃" : "复制"), count);
            return MsgBox.Show(msg, "清理快捷方式", "确认清理", null);
        }
        #endregion


        #region FixSortFuck
        /// <summary>
        /// 根据序号排序可能会缺排序的会插到列表最后，这里给修复的
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FixSortFuckOld()
        {
            // Reattaches nodes that are stored but not reachable from Root, consuming the list of
            // such nodes in stages. First, the tops of unreachable subtrees (nodes whose parent is
            // not also unreachable) are taken out and appended. Then the subtrees beneath catalog
            // tops are reordered. Whatever remains, such as nodes whose parents form a loop among
            // themselves, is appended under Root.
            HashSet<string> keyroot;
            var fuckedOrKeyRoot = ReadAllFuckedOrKeyRootNodeFromDbAndFixFuckedCatalog(out keyroot);
            if (!fuckedOrKeyRoot.xIsNullOrEmpty())
            {
                Log.Info($"检测出{fuckedOrKeyRoot?.Count}排序异常项；{keyroot?.Count}排序键值");
                fuckedOrKeyRoot.ForEach(a =>
                {
                    // A node that is its own parent would otherwise always find its parent in the
                    // list and never be picked as a top. Clearing its ParentId makes it a top that
                    // goes under Root.
                    if (a.ParentId == a.EntityId)
                    {
                        a.ParentId = null;
                    }
                });
                var roots = RemoveAllFuckedOrNonRootCatalog(fuckedOrKeyRoot);
                foreach (var e in roots.xSafeForEach())
                {
                    FixOneFuckedRoot(e, keyroot, fuckedOrKeyRoot);
                }
                if (!fuckedOrKeyRoot.xIsNullOrEmpty())
                {
                    Log.Info($"根据末尾向上搜索排序，新建{fuckedOrKeyRoot.Count} 个排序异常");
                    AppendNodesAsLastChildOfRoot(fuckedOrKeyRoot);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void FixOneFuckedRoot(EaseTalkTreeNode e, HashSet<string> keyroot, List<EaseTalkTreeNode> fuckedOrKeyRoot)
        {
            // The original parent is kept only if it is reachable from Root; otherwise Root adopts
            // the node.
            var par = (keyroot.Contains(e.ParentId)) ? e.ParentId : Root.EntityId;
            HandleNodeAppendAddRm(e, par);
            if (NodeIsCatalog(e))
            {
                FixOneSFChain(e, fuckedOrKeyRoot);
            }
        }

        /// <summary>
        /// 从列表中取出父节点不在列表中的节点
        /// </summary>
        /// <param name="nlist"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        List<EaseTalkTreeNode> RemoveAllFuckedOrNonRootCatalog(List<EaseTalkTreeNode> nlist)
        {
            // Nodes whose parent is not in the list are taken out of nlist and returned. The rest
            // stay in nlist for the later passes.
            var myset = HashSetEx.Create(nlist.Select(y => y.EntityId));
            return nlist.xRemove(x => !myset.Contains(x.ParentId));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void AppendNodesAsLastChildOfRoot(List<EaseTalkTreeNode> a)
        {
            // Nodes are appended one by one in list order. Each call reads the current tail again,
            // so they end up in this order after Root's existing children.
            foreach (var v in a)
            {
                HandleNodeAppendAddRm(v, Root.EntityId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void FixOneSFChain(EaseTalkTreeNode node, List<EaseTalkTreeNode> fuckedOrKeyRoot)
        {
            // Takes node's direct children out of the list and reorders their chain with
            // SortByChain_fuck, which saves the links it fixes. The children keep their ParentId,
            // and catalog children are handled the same way recursively.
            var children = RemoveChildrenFromList(node, fuckedOrKeyRoot);
            if (children.Count > 0)
            {
                children = SortByChain_fuck(children);
                foreach (var c in children)
                {
                    if (NodeIsCatalog(c))
                    {
                        FixOneSFChain(c, fuckedOrKeyRoot);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        List<EaseTalkTreeNode> RemoveChildrenFromList(EaseTalkTreeNode node, List<EaseTalkTreeNode> list)
        {
            return list.xRemove(a => a.ParentId == node.EntityId);
        }

        /// <summary>
        /// 读出数据库中不在根节点树里的节点，以及根节点树里所有节点的id
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        List<EaseTalkTreeNode> ReadAllFuckedOrKeyRootNodeFromDbAndFixFuckedCatalog(out HashSet<string> keyroot)
        {
            List<EaseTalkTreeNode> fucked = new List<EaseTalkTreeNode>();
            keyroot = new HashSet<string>();
            // Returns every stored tree node whose id is not reachable from Root, and fills
            // keyroot with the ids that are. An empty database gives an empty list and set.
            // Entities that are not tree nodes are ignored.
            var all = ReadAllEntitiesFromDb();
            if (!all.xIsNullOrEmpty())
            {
                keyroot = ReadAllTreeNodeIds() ?? new HashSet<string>();
                foreach (var e in all)
                {
                    if (!keyroot.Contains(e.EntityId))
                    {
                        var node = e as EaseTalkTreeNode;
                        if (node != null)
                        {
                            fucked.Add(node);
                        }
                    }
                }
            }
            return fucked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        List<EaseTalkEntityBase> ReadAllEntitiesFromDb()
        {
            List<EaseTalkEntityBase> all = new List<EaseTalkEntityBase>();
            // A null filter reads every entity of each type for this account.
            all.AddRange(DbHelper.GetEntityList(DbAccount, _catalogType, null));
            all.AddRange(DbHelper.GetEntityList(DbAccount, _leafType, null));
            return all;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        HashSet<string> ReadAllTreeNodeIds()
        {
            // The reachable ids include Root itself.
            var all = ReadAllNodesFromRoot();
            return HashSetEx.Create(all.Select(n => n.EntityId));
        }
        #endregion




    }
}
