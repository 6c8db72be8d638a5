/*
 * Keeps each parent's children as a doubly linked sibling list stored in the database, with PrevId
 * and NextId on every node and ParentId naming the parent, and repairs that list when the links
 * disagree. Reads walk the tree from Root through ReadAllDescendantNodeFromDb. Edits such as
 * append, unlink and delete rewrite the affected neighbours and pass them to
 * DbHelper.SaveEntitiesToSql in one batch. Two sorters rebuild a single chain from a parent's
 * unordered children: SortByChain splits them into consistent runs and can relink the runs, while
 * SortByChain_fuck walks from one head and patches each broken step. Both rely on
 * FixAndSplitOneChainFruadWithPrevId to pick a start when no node has a null PrevId.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ErenLib;
using ErenLib.Extensions;
using System.Runtime.CompilerServices;
using EaseTalk.Net.Api;
namespace EaseTalk.Common.TreeviewHelper
{
    using EaseTalkClientServerShare.Entity;
    using EaseTalkClientServerShare.Entity.Core;

    /// <summary>
    /// 针对本项目按照双链机制进行数据读写封装貌似也可以写成一个通用base类，但是难度有一些大，需要重写updatetime查找
    /// </summary>
    partial class TreeDbAccessor
    {
        bool _sortFuck;

        /// <summary>
        /// 根节点及其下所有节点
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        List<EaseTalkTreeNode> ReadAllNodesFromRoot()
        {
            // Root comes first, followed by the subtree in the order DoReadAllDescendantNodes
            // produces. Reading Root may load the root or create it.
            List<EaseTalkTreeNode> all = new List<EaseTalkTreeNode>();
            all.Add(Root);
            DoReadAllDescendantNodes(Root.EntityId, all);
            return all;
        }

        /// <summary>
        /// 读整个树
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="entityList"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoReadAllDescendantNodes(string parentId, List<EaseTalkTreeNode> entityList)
        {
            // Children come back with sort false, so they are in database order with catalogs
            // before leaves, and no links are repaired. Each child is added before its own
            // subtree, which gives pre-order: for Root holding [A(catalog) holding [c], b] the
            // result is Root, A, c, b.
            var list = ReadAllDescendantNodeFromDb(parentId, false);
            foreach (var node in list)
            {
                entityList.Add(node);
                if (NodeIsCatalog(node))
                {
                    DoReadAllDescendantNodes(node.EntityId, entityList);
                }
            }
        }

        /// <summary>
        /// Chooses one survivor among several root candidates: the one with the largest subtree.
        /// Because the comparison is &gt;=, a later candidate wins ties, so subtree sizes 3, 5, 5
        /// pick the third. The others are marked deleted and saved, and their subtrees are left as
        /// they are. The server's root id is then fetched; if it differs, the survivor takes that
        /// id and its direct children are re-pointed to it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        EaseTalkTreeNode FixExtraRoot(List<EaseTalkTreeNode> nlist)
        {
            EaseTalkTreeNode root = null;
            int maxcount = 0;
            foreach (var e in nlist)
            {
                var alist = ReadAllDescendantNodesFromDb(e.EntityId, false);
                // Null lists are skipped. An empty subtree counts as 0 and can still win while
                // maxcount is 0.
                if (alist != null && alist.Count >= maxcount)
                {
                    maxcount = alist.Count;
                    root = e;
                }
            }
            // Taking the survivor out leaves only the losers in nlist for marking.
            nlist.Remove(root);
            foreach (var i in nlist)
            {
                i.IsDeleted = true;
            }
            EaseTalkEntityBase[] arr = nlist.ToArray();
            DbHelper.SaveEntitiesToSql(arr);
            Log.Error($"修复{nlist.Count}根节点（db={DbAccount}");
            //恢复树稳定性
            var cTemp = DownRootApi.DownRoot(_catalogType, DbAccount);
            // An empty server answer, or one equal to the current id, leaves the survivor
            // unchanged.
            if (!string.IsNullOrEmpty(cTemp) && cTemp != root.EntityId)
            {
                var cold = ReadAllDescendantNodesFromDb(root.EntityId, false);
                List<EaseTalkTreeNode> modified = new List<EaseTalkTreeNode>();
                foreach (var c in cold)
                {
                    // Only nodes whose ParentId is the old root id are re-pointed. Deeper nodes
                    // point at their own catalogs, whose ids do not change.
                    if (c.ParentId == root.EntityId)
                    {
                        c.ParentId = cTemp;
                        modified.Add(c);
                    }
                }
                Log.Error($"修复树` {root.EntityId}改为{cTemp}");
                // The root's EntityId changes after its children were re-pointed, and it is saved
                // in the same batch as them.
                root.EntityId = cTemp;
                modified.Add(root);
                arr = modified.ToArray();
                DbHelper.SaveEntitiesToSql(arr);
            }
            return root;
        }

        /// <summary>
        /// 更新子项部分工作，算法慢
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parid"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpDate(EaseTalkTreeNode node, string parid)
        {
            // Detaches node from its parent and its sibling chain without deleting it. prev and
            // next are read fresh from the database and joined to each other, then node's three
            // link fields are cleared, and all three nodes are saved together. A head node leaves
            // next with a null PrevId, and a tail node leaves prev with a null NextId.
            node.ParentId = null;
            var prev = ReadNodeFromDbByEntityId(node.PrevId);
            var next = ReadNodeFromDbByEntityId(node.NextId);
            if (prev != null)
            {
                prev.NextId = next?.EntityId;
            }
            if (next != null)
            {
                next.PrevId = prev?.EntityId;
            }
            node.PrevId = null;
            node.NextId = null;
            DbHelper.SaveEntitiesToSql(node, prev, next);
        }

        /// <summary>
        /// 移动了到dest的下面（之后）
        /// 这个有点烦，需要考虑父是否一样，你只是在当前父轨道中移动node而已
        /// 感觉这个函数应该提到上一层，从形参上
        /// 
        /// 变换到peer上的添加操作
        /// 需要把上次tail.next 设置为自己
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parid"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleNodeAppendAddRm(EaseTalkTreeNode node, string parid)
        {
            // Appends node as the last child of parid. ReadLastChild returns the tail of parid's
            // chain in sorted order, without repair. The tail's NextId is pointed at node and
            // node's PrevId at the tail; when parid has no children, node gets a null PrevId. The
            // neighbours node had before are not updated here.
            node.ParentId = parid;
            node.NextId = null;
            var tail = ReadLastChild(parid);
            if (tail != null)
            {
                node.PrevId = tail.EntityId;
                tail.NextId = node.EntityId;
            }
            else
            {
                node.PrevId = null;
            }
            DbHelper.SaveEntitiesToSql(node, tail);
        }
        /// <summary>
        /// 是否为根
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool NodeIsRoot(EaseTalkTreeNode node)
        {
            // Compares ids only, so any loaded copy of the root counts as root. The call loads
            // Root if it is not loaded yet.
            return node.EntityId == Root.EntityId;
        }

        /// <summary>
        /// 从列表中弹出，构成新的双链
        /// </summary>
        /// <param name="node"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PopNodeFromTreeI(EaseTalkTreeNode node)
        {
            // Soft-deletes node and its whole subtree. For a non-root node, the siblings on either
            // side are joined around it. The root itself is never marked deleted or unlinked, so
            // calling this on Root empties the tree but keeps the root.
            List<EaseTalkTreeNode> modifiedNode = new List<EaseTalkTreeNode>();
            if (!NodeIsRoot(node))  //root 不能修改接口   
            {
                node.IsDeleted = true;
                modifiedNode.Add(node);
                var prev = ReadNodeFromDbByEntityId(node.PrevId);
                var next = ReadNodeFromDbByEntityId(node.NextId);
                if (prev != null)
                {
                    prev.NextId = next?.EntityId;
                    modifiedNode.Add(prev);
                }
                if (next != null)
                {
                    next.PrevId = prev?.EntityId;
                    modifiedNode.Add(next);
                }
            }
            // The descendants' own sibling links are not rewritten, since every node in the
            // subtree is marked deleted at the same time.
            var allChildren = ReadAllDescendantNodesFromDb(node.EntityId, false);
            foreach (var child in allChildren)
            {
                child.IsDeleted = true;
            }
            modifiedNode.AddRange(allChildren);
            Log.Info($"删除{modifiedNode.Count}节点以及{_catalogType.GetType().Name}子节点");
            EaseTalkEntityBase[] arr = modifiedNode.ToArray();
            DbHelper.SaveEntitiesToSql(arr);
        }




        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool KeyRootNode(EaseTalkTreeNode a)
        {
            return KeyRootNode(a.EntityId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool KeyRootNode(string entityid)
        {
            // True when at least one leaf or catalog has ParentId equal to entityid, that is, when
            // the node has any child. InsertNewNodeBetween uses this to require an empty parent
            // when no neighbour is given.
            return DbHelper.GetDBEntityWhere<EaseTalkTreeNode>(_leafType, DbAccount, ne => ne.ParentId == entityid) != null
            || DbHelper.GetDBEntityWhere<EaseTalkTreeNode>(_catalogType, DbAccount, ne => ne.ParentId == entityid) != null;
        }


        /// <summary>
        /// null-e.nextid-null-....-e.nextid-null
        /// path排序子树可能会失效
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        List<EaseTalkTreeNode> SortByChain_fuck(List<EaseTalkTreeNode> list)
        {
            // Produces one ordered chain from list and saves every link it had to patch. The walk
            // starts at a head node and then follows ReadNextNode until the working copy is empty,
            // so every input node ends up in the result. If an exception is thrown, the nodes
            // collected so far are returned.
            List<EaseTalkTreeNode> listret = new List<EaseTalkTreeNode>();
            if (!list.xIsNullOrEmpty())
            {
                try
                {
                    HashSet<EaseTalkTreeNode> modifiedSet = new HashSet<EaseTalkTreeNode>();

                    // The caller's list is not modified, because this works on a copy. Ordering
                    // the copy by EntityId descending means that, among several candidates, the
                    // one with the largest id is picked first.
                    list = list.OrderByDescending(y => y.EntityId).ToList();
                    var cur = Find_FristNodeWithNonePrevId(list, modifiedSet);
                    while (cur != null)
                    {
                        listret.Add(cur);
                        cur = ReadNextNode(cur, list, modifiedSet);
                    }
                    // The last node's NextId is cleared so the chain ends in null.
                    if (listret.Count > 0)
                    {
                        var last = listret[listret.Count - 1];
                        if (last.NextId != null)
                        {
                            last.NextId = null;
                            modifiedSet.Add(last);
                        }
                    }
                    if (modifiedSet.Count > 0)
                    {
                        Log.Info("排序修复(调整/插队)数量：" + modifiedSet.Count);
                        EaseTalkEntityBase[] now = modifiedSet.ToArray();
                        DbHelper.SaveEntitiesToSql(now);
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(e, "排序有问题0");
                }
            }
            return listret;
        }
        /// <summary>
        /// null-e.nextid-null-....-e.nextid-null
        /// path排序子树可能会失效,这个函数不检查子树，只管ChainAppend
        /// </summary>
        /// <param name="list"></param>
        /// <param name="autofix"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        List<EaseTalkTreeNode> SortByChain(List<EaseTalkTreeNode> list, bool autofix)
        {
            // Orders a parent's children by their links without assuming the links are consistent.
            // Runs are placed longest first; runs of equal length are ordered by their last node's
            // EntityId, descending. For example, runs of 2, 5 and 2 nodes come out as the 5, then
            // the two 2s with the larger tail id first. With autofix true the links are rewritten
            // so the result is one chain; with false nothing is saved, but the same order is
            // returned.
            List<EaseTalkTreeNode> sorted = new List<EaseTalkTreeNode>();
            if (!list.xIsNullOrEmpty())
            {
                try
                {
                    // After this call list is empty, because SplitList removes every node it
                    // places. Callers must use the returned list.
                    var okchains = SplitList(list);
                    okchains.Sort((l, r) =>
                    {
                        int ret = r.Count.CompareTo(l.Count);
                        if (ret == 0)
                        {
                            ret = r.Last().EntityId.CompareTo(l.Last().EntityId);
                        }
                        return ret;
                    });
                    if (autofix && !okchains.xIsNullOrEmpty())
                    {
                        LinkOkChains(okchains);
                    }
                    foreach (var e in okchains)
                    {
                        sorted.AddRange(e);
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(e, "排序有问题1");
                }
            }
            return sorted;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void LinkOkChains(List<List<EaseTalkTreeNode>> chains)
        {
            // Rewrites PrevId and NextId so that the runs, in their current order, read as one
            // chain. The first node gets a null PrevId and the last a null NextId. Each run's tail
            // and the next run's head are pointed at each other, and each pair inside a run is
            // made consistent in both directions. Only fields that change are recorded.
            // SortByChain calls this only with a non-empty list.
            List<EaseTalkTreeNode> modifiedNodes = new List<EaseTalkTreeNode>();
            EaseTalkTreeNode first = chains.First().FirstOrDefault();
            if (first?.PrevId != null)
            {
                first.PrevId = null;
                modifiedNodes.Add(first);
            }
            EaseTalkTreeNode last = chains.Last().LastOrDefault();
            if (last?.NextId != null)
            {
                last.NextId = null;
                modifiedNodes.Add(last);
            }
            for (int i = 1; i < chains.Count; i++)
            {
                var l = chains[i - 1].Last();
                var r = chains[i].First();
                if (l.NextId != r.EntityId)
                {
                    l.NextId = r.EntityId;
                    modifiedNodes.Add(l);
                }
                if (r.PrevId != l.EntityId)
                {
                    r.PrevId = l.EntityId;
                    modifiedNodes.Add(r);
                }
            }
            foreach (var chain in chains)
            {
                for (int i = 1; i < chain.Count; i++)
                {
                    var cur = chain[i - 1];
                    var next = chain[i];
                    if (cur.NextId != next.EntityId)
                    {
                        cur.NextId = next.EntityId;
                        modifiedNodes.Add(cur);
                    }
                    if (next.PrevId != cur.EntityId)
                    {
                        next.PrevId = cur.EntityId;
                        modifiedNodes.Add(next);
                    }
                }
            }
            if (!modifiedNodes.xIsNullOrEmpty())
            {
                // A node can be recorded both as a run boundary and as an inner pair member, so
                // Distinct runs before the single save.
                var arr = modifiedNodes.Distinct().ToArray();
                DbHelper.SaveEntitiesToSql(arr);
                Log.Info($"重排nextid成功，影响{arr.Length}项");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        List<List<EaseTalkTreeNode>> SplitList(List<EaseTalkTreeNode> cur)
        {
            // Each pass takes one run out of cur. While cur is non-empty,
            // SplitOneChainByNextIdAndPrevId always removes at least one node, so the loop ends
            // with cur empty.
            List<List<EaseTalkTreeNode>> li = new List<List<EaseTalkTreeNode>>();
            while (cur.Count > 0)
            {
                var c = SplitOneChainByNextIdAndPrevId(cur);
                if (!c.xIsNullOrEmpty()) li.Add(c);
            }

            return li;
        }

        #region  private

        [MethodImpl(MethodImplOptions.NoInlining)]
        List<EaseTalkTreeNode> SplitOneChainByNextIdAndPrevId(List<EaseTalkTreeNode> cur)
        {
            // The run starts at the first node with a null PrevId. When no such node is left,
            // FixAndSplitOneChainFruadWithPrevId picks a start by walking backward along NextId
            // references.
            EaseTalkTreeNode n = cur.FirstOrDefault(a => a.PrevId == null) ?? FixAndSplitOneChainFruadWithPrevId(cur);
            List<EaseTalkTreeNode> li = new List<EaseTalkTreeNode>();
            while (n != null)
            {
                cur.Remove(n);
                li.Add(n);
                // The successor is chosen in this order: a node named by n.NextId that also points
                // back to n, then any node named by n.NextId, then any node that names n as its
                // PrevId. Nodes are removed from cur as they are taken, so a ring of links cannot
                // loop forever.
                n = cur.FirstOrDefault(a => a.EntityId == n.NextId && a.PrevId == n.EntityId)
                    ?? cur.FirstOrDefault(a => a.EntityId == n.NextId)
                    ?? cur.FirstOrDefault(a => a.PrevId == n.EntityId);
            }
            // A null result occurs only when cur was empty.
            if (li.Count == 0) li = null;
            return li;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        EaseTalkTreeNode ReadNextNode(EaseTalkTreeNode cur, List<EaseTalkTreeNode> list, HashSet<EaseTalkTreeNode> modifiedSet)
        {
            // Returns cur's successor and removes it from list, patching links when needed. If
            // only cur.NextId agrees, the successor's PrevId is set to cur. If no node matches
            // cur.NextId, a new head is taken from the remaining nodes and spliced after cur,
            // which changes both cur and that node. An empty list ends the walk with null.
            if (list.Count == 0) return null;
            var next = list.FirstOrDefault(a => a.EntityId == cur.NextId && a.PrevId == cur.EntityId);
            if (next == null)
            {
                next = list.FirstOrDefault(a => a.EntityId == cur.NextId);
                if (next != null)
                {
                    next.PrevId = cur.EntityId;
                    modifiedSet.Add(next);
                }
                else
                {
                    // list is non-empty at this point, so a node is always returned.
                    next = FixAndSplitOneChainFruadWithPrevId(list);
                    next.PrevId = cur.EntityId;
                    cur.NextId = next.EntityId;
                    modifiedSet.Add(next);
                    modifiedSet.Add(cur);
                }
            }
            if (next != null)
            {
                list.Remove(next);
            }
            return next;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        EaseTalkTreeNode Find_FristNodeWithNonePrevId(List<EaseTalkTreeNode> list, HashSet<EaseTalkTreeNode> modifiedSet)
        {
            // Takes the head of the walk out of list: a node with a null PrevId if there is one.
            // Otherwise a node chosen by FixAndSplitOneChainFruadWithPrevId has its PrevId cleared
            // and is recorded for saving.
            var cur = list.FirstOrDefault(e => e.PrevId == null);
            if (cur == null)
            {
                cur = FixAndSplitOneChainFruadWithPrevId(list);
                cur.PrevId = null;
                modifiedSet.Add(cur);
            }
            if (cur != null)
            {
                list.Remove(cur);
            }
            return cur;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void add_first(EaseTalkTreeNode node, EaseTalkTreeNode peer)
        {
            // Inserts node directly after peer under peer's parent. InsertNewNodeBetween reloads
            // peer's old successor, links it after node, and saves all three.
            InsertNewNodeBetween(node, peer.ParentId, peer, null);
        }

        #endregion


    }

}
