/*
 * Handles reads: queries a parent's direct children for both node types, optionally orders them by
 * their sibling links through SortByChain, and builds whole subtrees by recursing through
 * catalogs. NodeIsCatalog and NodeIsLeaf decide recursion by exact type.
 * FixAndSplitOneChainFruadWithPrevId supplies a chain start to the sorters.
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
        public bool CatalogDirectoryNameFresh(string par, string name)
        {
            // True when a catalog directly under par already has this name. Catalogs whose PrevId
            // equals their ParentId are not counted.
            return DbHelper.GetDBEntityWhere(_catalogType, DbAccount, a => (a as EaseTalkTreeNode).ParentId == par
            && (a as EaseTalkTreeCatalog).Name == name
            && (a as EaseTalkTreeNode).PrevId != (a as EaseTalkTreeNode).ParentId) != null;
        }

        /// <summary>
        /// 返回某类型的直接子节点
        /// </summary>
        /// <param name="type"></param>
        /// <param name="dbAccessor"></param>
        /// <param name="parentId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<EaseTalkTreeNode> ReadAllDescendantNodeFromDb(Type type, string dbAccessor, string parentId)
        {
            // Queries one node type per call. The public overload queries catalogs and leaves
            // separately and merges the results.
            return DbHelper.GetDateList<EaseTalkTreeNode>(type, dbAccessor, a => a.ParentId == parentId);
        }

        /// <summary>
        /// 把 child catalog也列出来
        /// 把整个子树都列出来
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<EaseTalkTreeNode> ReadAllDescendantNodesFromDb(string parentId, bool sort = true)
        {
            // Each level's children are listed before any grandchildren: for children [A(catalog),
            // b] with A holding [c], the result is A, b, c. With sort true, each level follows its
            // chain order, and no links are repaired.
            List<EaseTalkTreeNode> nlist = new List<EaseTalkTreeNode>();
            var children = ReadAllDescendantNodeFromDb(parentId, sort);
            nlist.AddRange(children);
            foreach (var n in children)
            {
                if (NodeIsCatalog(n))
                {
                    nlist.AddRange(ReadAllDescendantNodesFromDb(n.EntityId, sort));
                }
            }
            return nlist;
        }

        /// <summary>
        /// 这个节点是Catalog
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool NodeIsCatalog(EaseTalkTreeNode a)
        {
            // The type comparison is exact, so a subclass of the catalog type is not treated as a
            // catalog and its children are not descended into.
            return a.GetType().Equals(_catalogType);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool NodeIsLeaf(EaseTalkTreeNode a)
        {
            return a.GetType().Equals(_leafType);
        }
        /// <summary>
        /// 读直接子节点
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<EaseTalkTreeNode> ReadAllDescendantNodeFromDb(string parentId, bool sort = true, bool cares = false)
        {
            // Unsorted output lists catalogs before leaves. With sort, chain order is used and
            // cares is passed as autofix, so only callers passing true write repaired links back.
            List<EaseTalkTreeNode> nlist = new List<EaseTalkTreeNode>();
            var list = ReadAllDescendantNodeFromDb(_catalogType, DbAccount, parentId);
            if (!list.xIsNullOrEmpty()) nlist.AddRange(list);
            list = ReadAllDescendantNodeFromDb(_leafType, DbAccount, parentId);
            if (!list.xIsNullOrEmpty()) nlist.AddRange(list);

            if (sort)
            {
                var list2 = SortByChain(nlist, cares);
                nlist = list2;
            }

            return nlist;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<EaseTalkTreeNode> ReadChildCatalogsFromDb(string parentId)
        {
            // Sorting happens before filtering, so catalogs come back in sibling order.
            var all = ReadAllDescendantNodeFromDb(parentId, true, false);
            return all.Where(a => NodeIsCatalog(a)).ToList();
        }



    
        [MethodImpl(MethodImplOptions.NoInlining)]
        EaseTalkTreeNode ReadLastChild(string id)
        {
            // The children are sorted without repair, and the last element is the tail of the
            // longest-first run order. Returns null when there are no children.
            var l1 = ReadAllDescendantNodeFromDb(id, true);
            if (l1 != null && l1.Count > 0)
                return l1.Last();
            else
                return null;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        EaseTalkTreeNode FixAndSplitOneChainFruadWithPrevId(List<EaseTalkTreeNode> list)
        {
            // Walks backward from the first node, each time finding the node whose NextId names
            // the current one. The walk stops when no predecessor exists or when it comes back to
            // the start of a ring. The earliest node reached becomes a chain head; the result is
            // null only for an empty list.
            EaseTalkTreeNode n = list.FirstOrDefault();
            EaseTalkTreeNode first = n;
            while (n != null)
            {
                var nn = list.FirstOrDefault(a => a.NextId == n.EntityId);
                if (nn == null || nn == first)
                {
                    break;
                }
                else
                {
                    n = nn;
                }
            }
            return n;
        }



    }
}
