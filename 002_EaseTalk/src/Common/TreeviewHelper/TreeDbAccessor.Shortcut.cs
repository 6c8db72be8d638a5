using System.Collections.Generic;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Core;

namespace EaseTalk.Common.TreeviewHelper
{
    /// <summary>
    /// The names the shortcut exporters read the tree by.
    /// </summary>
    public partial class TreeDbAccessor
    {
        /// <summary>The direct children of the node, in chain order.</summary>
        public List<EaseTalkTreeNode> GetSubObjsByPid(string parentId) => ReadAllDescendantNodeFromDb(parentId);

        public List<EaseTalkTreeNode> ReadChildren(string parentId, bool sort = true, bool cares = false) => ReadAllDescendantNodeFromDb(parentId, sort, cares);

        public bool IsCatalogNode(EaseTalkTreeNode node) => NodeIsCatalog(node);

        public bool IsCatalog(EaseTalkTreeNode node) => NodeIsCatalog(node);
    }
}
