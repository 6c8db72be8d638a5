/*
 * Supplies the robot rule tree with its node names, dialog flows and editors, where catalog nodes
 * are RobotRuleCatalogEntityV2 and leaf nodes are RobotRuleEntityV2. The catalog add and edit
 * paths first check login, then share one name prompt whose validator rejects blank or
 * already-used names. They report the result through the callback, with null meaning nothing
 * changed. Rule add and edit go to WndRuleEditorV2.
 */
using EaseTalk.Common;
using EaseTalk.Common.Windows;
using System;
using EaseTalk.Common.TreeviewHelper;
using EaseTalkClientServerShare.Entity;
using System.Windows;
using EaseTalkClientServerShare.Entity.Rule;
using System.Windows.Controls;

namespace EaseTalk.RobotV2
{
    class RuleTreeViewControllerV2 : TreeViewController
    {
        /// <summary>
        /// Registers the catalog type and the rule type with the base controller, which tell group
        /// nodes apart from rule nodes.
        /// </summary>
        public RuleTreeViewControllerV2(string dbAccount, string seller) : base(typeof(RobotRuleCatalogEntityV2), typeof(RobotRuleEntityV2), dbAccount, seller) { }
        public override string GetNodeName(EaseTalkTreeNode node)
        {
            // Expects a catalog node; any other node type makes the cast null and the property
            // read throws.
            return (node as RobotRuleCatalogEntityV2).Name;
        }

        public override string GetNodeIntention(EaseTalkTreeNode node)
        {
            // Expects a rule node, for the same reason as the catalog cast above.
            return (node as RobotRuleEntityV2).Intention;
        }

        public override string GetNodeGroup(EaseTalkTreeNode node)
        {
            return null;
        }

        public override string GetNodeCatalogTemplateKey()
        {

            return "CatalogTemplateKey_Robot";
        }

        void TryEditNodeCatalog(string parentId, Window owner, string old, Action<string> callback)
        {
            // The validator returns null to accept the input, or an error message to reject it and
            // keep the prompt open.
            WndInput.MyShow("编辑", "请输入分组名称", callback, old, null, name =>
            {
                string res = null;
                if (ErenLib.Extensions.StringEx.xIsNullOrEmptyOrSpace(name))
                {
                    res = "分组名称不可为空。";
                }
                else if (name != old)
                {
                    // A true result is treated as a clash with a sibling under parentId.
                    if (DbAccessor.CatalogDirectoryNameFresh(parentId, name))
                    {
                        res = "分组名称已存在。请更换其他名称后重试。";
                    }
                }
                return res;
            }, owner, false);
        }

        public override void OnEditCatalog(EaseTalkTreeNode nodeEntity, Window owner, Action<EaseTalkTreeNode> callback)
        {
            if (QnHelper.Auth.CheckAuthOrShowLogin(Seller))
            {
                RobotRuleCatalogEntityV2 cat = nodeEntity as RobotRuleCatalogEntityV2;
                // Sibling names are checked under the node's parent, not under the node itself.
                TryEditNodeCatalog(nodeEntity.ParentId, owner, cat.Name, name =>
                {
                    if (!ErenLib.Extensions.StringEx.xIsNullOrEmptyOrSpace(name))
                    {
                        cat.Name = name;
                    }
                    else
                    {
                        // A blank result is reported as null, so the caller makes no change.
                        cat = null;
                    }
                    // On success the node passed in is renamed in place and handed back, not a
                    // copy.
                    callback.Invoke(cat);
                });
            }
            else
            {
                callback.Invoke(null);
            }
        }

        public override void OnAddCatalog(EaseTalkTreeNode parentEntity, Window owner, Action<EaseTalkTreeNode> callback, object param = null)
        {
            if (QnHelper.Auth.CheckAuthOrShowLogin(Seller))
            {
                RobotRuleCatalogEntityV2 cat = null;
                // The new group's siblings are the children of parentEntity, so the clash check
                // uses parentEntity.EntityId.
                TryEditNodeCatalog(parentEntity.EntityId, owner, null, name =>
                {
                    if (!ErenLib.Extensions.StringEx.xIsNullOrEmptyOrSpace(name))
                    {
                        cat = EntityHelper.Create<RobotRuleCatalogEntityV2>(DbAccount);
                        cat.ParentId = parentEntity.EntityId;
                        cat.Name = name;
                    }
                    // cat stays null when the name is blank, so the caller receives null and adds
                    // nothing.
                    callback.Invoke(cat);
                });
            }
            else
            {
                callback.Invoke(null);
            }
        }

        public override void OnEditNodeInfo(EaseTalkTreeNode nodeEntity, Window owner, Action<EaseTalkTreeNode> callback)
        {
            var ent = nodeEntity as RobotRuleEntityV2;

            RuleEditor.WndRuleEditorV2.Edit(ent, Seller, DbAccount, owner, callback);
        }

        public override void OnSharewithrules(EaseTalkTreeNode nodeEntity, Window owner, Action<EaseTalkTreeNode> callback, object param = null)
        {
            var wndAdd = new WndAddSharewithruleCategory(nodeEntity.EntityId,DbAccount, Seller);
            wndAdd.Owner = owner;
            // The dialog is modal and the callback is not invoked here.
            wndAdd.ShowDialog();
           
        }
        public override void OnAddNodeInfo(EaseTalkTreeNode nodeEntity, Window owner, Action<EaseTalkTreeNode> callback, object param = null)
        {
            // nodeEntity is used as the parent: the new rule is created under its EntityId.
            RuleEditor.WndRuleEditorV2.CreateNew(nodeEntity.EntityId, DbAccount, Seller, owner, callback);
        }

        public override string GetNodeGroupTemplateKey(EaseTalkTreeNode node)
        {
            return null;
        }
    }
}
