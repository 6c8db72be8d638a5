/*
 * Holds the write helpers and ancestry queries. Saves go straight to DbHelper. Lookups by id try
 * the leaf type first and then the catalog type, and ancestors are found by following ParentId
 * through catalogs. DeleteNode and InsertNewNodeBetween keep a parent's sibling chain consistent
 * by rewriting the neighbours they touch. Those neighbours are saved with the node, or added to a
 * caller's batch instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ErenLib;
using ErenLib.Extensions;
using System.Runtime.CompilerServices;

namespace EaseTalk.Common.TreeviewHelper
{
    using EaseTalkClientServerShare.Entity.Core;
    using EaseTalkClientServerShare.Entity;

    /// <summary>
    /// 针对本项目按照双链机制进行数据读写封装貌似也可以写成一个通用base类，但是难度有一些大，需要重写updatetime查找
    /// </summary>
    partial class TreeDbAccessor
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddNewNodeToDb(EaseTalkTreeNode node)
        {
            DbHelper.SaveEntityToSql(node);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveEntitiesToSql(params EaseTalkEntityBase[] arr)
        {
            DbHelper.SaveEntitiesToSql(arr);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<EaseTalkTreeNode> ReadAncestorList(EaseTalkTreeNode fromNode, bool includeSelf = true, bool includeRoot = false)
        {
            // Climbs ParentId until reaching a node without one, and an assertion fails if a
            // parent catalog is missing. Without includeRoot the topmost node is dropped, then the
            // list is reversed to run top-down. Example: leaf L in A under Root gives [L, A,
            // Root], then [L, A], returned as [A, L].
            List<EaseTalkTreeNode> ancestors = new List<EaseTalkTreeNode>();
            if (includeSelf) ancestors.Add(fromNode);
            while (!string.IsNullOrEmpty(fromNode.ParentId))
            {
                fromNode = ReadCatalogFromDbByEntityId(fromNode.ParentId);
                Util.Assert(fromNode != null, "");
                ancestors.Add(fromNode);
            }
            // The dropped node is the last one added. That is fromNode itself when it has no
            // parent and includeSelf is true.
            if (!includeRoot && ancestors.Count > 0)
            {
                ancestors.RemoveAt(ancestors.Count - 1);
            }
            ancestors.Reverse();
            return ancestors;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool IsDescendantOf(EaseTalkTreeNode node, EaseTalkTreeCatalog catalog)
        {
            // Compares each ancestor's id with catalog while climbing through catalogs. Returns
            // false on reaching a node without a parent or a parent that cannot be read. A catalog
            // is not its own descendant.
            do
            {
                if (node.ParentId == catalog.EntityId) return true;
                if (string.IsNullOrEmpty(node.ParentId))
                {
                    break;
                }
                node = ReadCatalogFromDbByEntityId(node.ParentId);
            } while (node != null);
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private EaseTalkTreeNode ReadCatalogFromDbByEntityId(string entityId)
        {
            return ReadNodeFromDbByEntityId(entityId, _catalogType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EaseTalkTreeNode ReadNodeFromDbByEntityId(string entityId, Type type)
        {
            return (EaseTalkTreeNode)DbHelper.GetDBEntityByEntityId(type, DbAccount, entityId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EaseTalkTreeNode ReadNodeFromDbByEntityId(string entityId)
        {
            if (entityId == null) return null;
            // A null id returns null without a query. Otherwise the leaf type is tried before the
            // catalog type, so callers need not know a node's type.
            return ReadNodeFromDbByEntityId(entityId, _leafType) ?? ReadNodeFromDbByEntityId(entityId, _catalogType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteNode(EaseTalkTreeNode node)
        {
            // Soft-deletes node and joins its two neighbours, which are read fresh from the
            // database. Unlike PopNodeFromTreeI, it leaves children untouched and does not check
            // for the root.
            var prev = ReadNodeFromDbByEntityId(node.PrevId);
            var next = ReadNodeFromDbByEntityId(node.NextId);
            node.IsDeleted = true;
            if (prev != null)
            {
                prev.NextId = next?.EntityId;
            }
            if (next != null)
            {
                next.PrevId = prev?.EntityId;
            }
            DbHelper.SaveEntitiesToSql(node, prev, next);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InsertNewNodeBetween(EaseTalkTreeNode n, string parentId, EaseTalkTreeNode prev, EaseTalkTreeNode next, HashSet<EaseTalkTreeNode> modifiedSet = null)
        {
            // Preconditions: parentId is set, and any given neighbour already belongs to that
            // parent. When n has no DbAccount, it takes prev's, or else next's.
            Util.Assert(!string.IsNullOrEmpty(parentId));
            if (prev != null) Util.Assert(prev.ParentId == parentId);
            if (next != null) Util.Assert(next.ParentId == parentId);
            n.ParentId = parentId;
            if (string.IsNullOrEmpty(n.DbAccount))
            {
                n.DbAccount = prev?.DbAccount ?? next.DbAccount;
            }
            Util.Assert(!string.IsNullOrEmpty(n.DbAccount), errorcode: nameof(Common));

            // With both neighbours, n is linked directly between them. A node that sat between
            // prev and next before is not updated.
            if (prev != null && next != null)
            {
                n.PrevId = prev.EntityId;
                n.NextId = next.EntityId;
                prev.NextId = n.EntityId;
                next.PrevId = n.EntityId;
            }
            else if (prev != null)
            {
                // With only prev, n takes prev's old successor, which is reloaded from the
                // database and pointed back at n.
                n.PrevId = prev.EntityId;
                n.NextId = prev.NextId;
                prev.NextId = n.EntityId;
                next = ReadNodeFromDbByEntityId(n.NextId);
                if (next != null) next.PrevId = n.EntityId;
            }
            else if (next != null)
            {
                // With only next, n takes next's old predecessor, which is reloaded and pointed
                // forward at n.
                n.NextId = next.EntityId;
                n.PrevId = next.PrevId;
                next.PrevId = n.EntityId;
                prev = ReadNodeFromDbByEntityId(n.PrevId);
                if (prev != null) prev.NextId = n.EntityId;
            }
            else
            {
                // With no neighbours, n becomes a chain of one node. This is allowed only when no
                // node already has parentId as its parent.
                n.PrevId = null;
                n.NextId = null;
                Util.Assert(!KeyRootNode(n.ParentId),errorcode: nameof(Common));
            }
            // When modifiedSet is given, the caller saves later in its own batch. Otherwise n and
            // both neighbours are saved now.
            if (modifiedSet == null)
            {
                DbHelper.SaveEntitiesToSql(n, prev, next);
            }
            else
            {
                if (n != null) modifiedSet.Add(n);
                if (prev != null) modifiedSet.Add(prev);
                if (next != null) modifiedSet.Add(next);
            }
        }
    }
}
