using System;
using System.Linq;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Core;

namespace EaseTalk.Common.TreeviewHelper
{
    /// <summary>
    /// Moving, renaming and removing one node, as the robot rules ask for it.
    /// </summary>
    public partial class TreeDbAccessor
    {
        private const string CatalogPathSeparator = ">";

        /// <summary>Puts a new catalog at the end of the parent (and saves it).</summary>
        public void AddCatalog(EaseTalkTreeNode catalog, string parentId) => HandleNodeAppendAddRm(catalog, parentId);

        /// <summary>
        /// Moves the node to the end of the catalog named by the path from the root, e.g.
        /// "售后>退货". Nothing moves when a catalog of the path does not exist.
        /// </summary>
        public void MoveToNewAncestor(EaseTalkTreeNode node, string catalogPath)
        {
            var parent = Root;
            foreach (var name in catalogPath.Split(new[] { CatalogPathSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                parent = ReadChildCatalogsFromDb(parent.EntityId).FirstOrDefault(c => (c as EaseTalkTreeCatalog)?.Name == name.Trim());
                if (parent == null) return;
            }
            UpDate(node, null);
            HandleNodeAppendAddRm(node, parent.EntityId);
        }

        /// <summary>Gives the rule or synonym its new meaning and saves it.</summary>
        public void SetNewTreeNodeMeaning(EaseTalkTreeNode node, string meaning)
        {
            if (node is RobotRuleEntity rule) rule.Meaning = meaning;
            else if (node is SynonymEntity synonym) synonym.Meaning = meaning;
            SaveEntitiesToSql(node);
        }

        public void RemoveTreeNoe(EaseTalkTreeNode node) => DeleteNode(node);
    }
}
