using System;
using System.Windows;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Core;

namespace EaseTalk.Common.TreeviewHelper
{
    /// <summary>
    /// What a CtlTreeView asks of the tree it shows: the texts and icons of catalog and leaf nodes,
    /// and the dialogs that make and edit them. One controller serves one kind of tree (rules,
    /// synonyms, V2 rules, shortcuts): it is built over the catalog and leaf entity types, whose
    /// nodes it reads and writes through DbAccessor.
    /// The controllers of the kinds were written with different method names for the same steps;
    /// each name here falls through to the next, so a controller overrides whichever it uses and
    /// the tree calls the first of each line (CatalogHeader, EntityHeader, EntityTips,
    /// CatalogIconImage, EntityIcon, CreateCatalog, RenameCatalog, CreateEntity, EditEntity).
    /// A dialog step answers through the callback: the new or changed node, or null when nothing
    /// is to be saved.
    /// </summary>
    public class TreeViewController
    {
        public string DbAccount { get; private set; }
        public string Seller { get; private set; }
        public TreeDbAccessor DbAccessor { get; private set; }

        public TreeViewController(Type catalogType, Type leafType, string dbAccount, string seller)
            : this(new TreeDbAccessor(catalogType, leafType, dbAccount), seller)
        {
        }

        public TreeViewController(TreeDbAccessor dbAccessor, string seller)
        {
            DbAccessor = dbAccessor;
            DbAccount = dbAccessor.DbAccount;
            Seller = seller;
        }

        #region texts
        public virtual string CatalogHeader(EaseTalkTreeNode node) => GetNodeName(node);
        public virtual string GetNodeName(EaseTalkTreeNode node) => GetCatalogName(node);
        public virtual string GetCatalogName(EaseTalkTreeNode node) => (node as EaseTalkTreeCatalog)?.Name;

        public virtual string EntityHeader(EaseTalkTreeNode node) => GetNodeValue(node);
        public virtual string GetNodeValue(EaseTalkTreeNode node) => GetNodeIntention(node);
        public virtual string GetNodeIntention(EaseTalkTreeNode node) => GetItemMeaning(node);
        public virtual string GetItemMeaning(EaseTalkTreeNode node) => node.EntityId;

        public virtual string EntityTips(EaseTalkTreeNode node) => GetTips(node) ?? GetItemContent(node);
        public virtual string GetTips(EaseTalkTreeNode node) => null;
        public virtual string GetItemContent(EaseTalkTreeNode node) => null;

        /// <summary>The group a leaf is shown under (V2 rules); null for none.</summary>
        public virtual string GetNodeGroup(EaseTalkTreeNode node) => null;
        public virtual string GetNodeGroupTemplateKey(EaseTalkTreeNode node) => null;
        public virtual string GetNodeCatalogTemplateKey() => null;

        /// <summary>The title of the tree; null for none.</summary>
        public virtual string GetTitle() => null;
        #endregion

        #region icons
        public virtual string CatalogIconImage() => GetCatalogImagePath();
        public virtual string GetCatalogImagePath() => null;
        public virtual string GetTreeViewDefaultCatalogImagePath(EaseTalkTreeNode node) => null;

        public virtual string EntityIcon(EaseTalkTreeNode node) => GetNodeImagePath(node);
        public virtual string GetNodeImagePath(EaseTalkTreeNode node) => null;
        #endregion

        #region dialogs
        public virtual void CreateCatalog(EaseTalkTreeNode parent, Window owner, Action<EaseTalkTreeNode> callback, object hint = null) => AddCatalog(parent, owner, callback, hint);
        public virtual void AddCatalog(EaseTalkTreeNode parent, Window owner, Action<EaseTalkTreeNode> callback, object hint = null) => OnAddCatalog(parent, owner, callback, hint);
        public virtual void OnAddCatalog(EaseTalkTreeNode parent, Window owner, Action<EaseTalkTreeNode> callback, object hint = null) => callback(null);

        public virtual void RenameCatalog(EaseTalkTreeNode node, Window owner, Action<EaseTalkTreeNode> callback) => EditCatalog(node, owner, callback);
        public virtual void EditCatalog(EaseTalkTreeNode node, Window owner, Action<EaseTalkTreeNode> callback) => OnEditCatalog(node, owner, callback);
        public virtual void OnEditCatalog(EaseTalkTreeNode node, Window owner, Action<EaseTalkTreeNode> callback) => callback(null);

        public virtual void CreateEntity(EaseTalkTreeNode parent, Window owner, Action<EaseTalkTreeNode> callback, object hint = null) => CreateItem(parent, owner, callback, hint);
        public virtual void CreateItem(EaseTalkTreeNode parent, Window owner, Action<EaseTalkTreeNode> callback, object hint = null) => AddItem(parent, owner, callback, hint);
        public virtual void AddItem(EaseTalkTreeNode parent, Window owner, Action<EaseTalkTreeNode> callback, object hint = null) => OnAddNodeInfo(parent, owner, callback, hint);
        public virtual void OnAddNodeInfo(EaseTalkTreeNode parent, Window owner, Action<EaseTalkTreeNode> callback, object hint = null) => callback(null);

        public virtual void EditEntity(EaseTalkTreeNode node, Window owner, Action<EaseTalkTreeNode> callback) => EditItem(node, owner, callback);
        public virtual void EditItem(EaseTalkTreeNode node, Window owner, Action<EaseTalkTreeNode> callback) => OnEditNodeInfo(node, owner, callback);
        public virtual void OnEditNodeInfo(EaseTalkTreeNode node, Window owner, Action<EaseTalkTreeNode> callback) => callback(null);

        /// <summary>Shares the rules of the node with other shops (V2 rules); nothing by default.</summary>
        public virtual void OnSharewithrules(EaseTalkTreeNode node, Window owner, Action<EaseTalkTreeNode> callback, object hint = null)
        {
        }
        #endregion
    }
}
