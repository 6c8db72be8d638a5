/*
 * Supplies the robot rule tree view with names, values and image paths for its catalog and rule
 * nodes, and with the dialogs that add or edit them. Adding or renaming a catalog goes through one
 * shared name prompt, and both are refused with a null callback when the seller lacks permission.
 * Rule items open the rule editor instead, with no permission check in this class. Each operation
 * reports its outcome through a callback, and the catalog ones pass null when nothing was added or
 * changed.
 */
using ErenLib.Extensions;
using System;
using System.IO;
using System.Windows;
using EaseTalk.Common;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Rule
{
    internal class RuleTreeViewController : Common.TreeviewHelper.TreeViewController
    {
        /// <summary>
        /// Catalog nodes are RobotRuleCatalogEntity and leaf nodes RobotRuleEntity; the account and
        /// seller go to the base class and come back here as DbAccount and Seller.
        /// </summary>
        public RuleTreeViewController(string dbAccount, string seller) : base(typeof(RobotRuleCatalogEntity), typeof(RobotRuleEntity), dbAccount, seller) { }
        public override string GetNodeName(EaseTalkTreeNode a)
        {
            // Expects a catalog node: for any other node the as cast yields null and reading Name
            // throws.
            return (a as RobotRuleCatalogEntity).Name;
        }
        public override string GetNodeValue(EaseTalkTreeNode a)
        {
            return (a as RobotRuleEntity).Meaning;
        }
        public override string GetNodeImagePath(EaseTalkTreeNode a)
        {
            return null;
        }
        public override string GetCatalogImagePath()
        {
            return "Images/CommonFolder.png";
        }
        /// <summary>
        /// The validator returns error text to reject the input or null to accept it, and parentId
        /// scopes the duplicate-name check.
        /// </summary>
        private void WndInput(string parentId, Window owner, string old, Action<string> callback)
        {
            Common.Windows.WndInput.MyShow("修改机器人分类名", "请输入新的机器人分类名", callback, old, null, (a) =>
            {
                string error = null;
                if (a.xIsNullOrEmptyOrSpace())
                {
                    error = "分类名不能为空！";
                }
                else if (a != old && DbAccessor.CatalogDirectoryNameFresh(parentId, a))
                {
                    error = "同名分类已经存在，请用另外的名称";
                }
                return error;
            }, owner, false);
        }
        public override void EditCatalog(EaseTalkTreeNode a, Window owner, Action<EaseTalkTreeNode> callback)
        {
            if (QnHelper.Auth.IfHasPermit(Seller))
            {
                var cat = a as RobotRuleCatalogEntity;

                // Duplicates are sought among siblings, so the catalog's own ParentId is passed.
                WndInput(a.ParentId, owner, cat.Name, (b) =>
                {
                    if (!b.xIsNullOrEmptyOrSpace())
                    {
                        cat.Name = b;
                    }
                    else
                    {
                        // A blank result counts as a cancel, so the callback gets null and the
                        // name stays unchanged.
                        cat = null;
                    }
                    callback.Invoke(cat);
                });
            }
            else
            {
                callback(null);
            }
        }
        public override void EditItem(EaseTalkTreeNode a, Window owner, Action<EaseTalkTreeNode> callback)
        {
            WndRuleEditor.Edit(a as RobotRuleEntity, Seller, DbAccount, owner, callback);
        }
        public override void AddCatalog(EaseTalkTreeNode parent, Window owner, Action<EaseTalkTreeNode> callback,object extra=null)
        {
            if (QnHelper.Auth.IfHasPermit(Seller))
            {
                RobotRuleCatalogEntity ent = null;
                // Here the new catalog's siblings are the parent's children, so the parent's
                // EntityId is the scope; ent stays null unless a non-blank name comes back.
                WndInput(parent.EntityId, owner, null, (b) =>
                {
                    if (!b.xIsNullOrEmptyOrSpace())
                    {
                        ent = EntityHelper.Create<RobotRuleCatalogEntity>(DbAccount);
                        ent.ParentId = parent.EntityId;
                        ent.Name = b;
                    }
                    callback.Invoke(ent);
                });
            }
            else
            {
                callback(null);
            }
        }
        public override void AddItem(EaseTalkTreeNode parent, Window owner, Action<EaseTalkTreeNode> callback,object extra=null)
        {
            // The new rule is placed under the parent's id, and any permission check is left to
            // the editor.
            WndRuleEditor.CreateNew(parent.EntityId, DbAccount, Seller, owner, callback);
        }
        public override string GetTreeViewDefaultCatalogImagePath(EaseTalkTreeNode a)
        {
            return null;
        }
    }
}
