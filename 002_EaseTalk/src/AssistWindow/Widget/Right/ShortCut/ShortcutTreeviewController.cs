/*
 * Adapts the generic tree-view controller to shortcut catalogs and shortcut entries by supplying
 * the dialogs for creating, renaming and editing nodes and the strings used to display them.
 * Creating and renaming a catalog share one input dialog. Its validator rejects blank names and
 * names for which DbAccessor.CatalogDirectoryNameFresh returns true under the parent. Results
 * reach the tree through callbacks, with null passed when the entered name is blank. Header and
 * tip methods turn line breaks into literal "\n" text so each node shows on one line.
 */
using System;
using EaseTalk.Common.TreeviewHelper;
using EaseTalkClientServerShare.Entity;
using System.Windows;
using EaseTalkClientServerShare.Entity.Core;
using EaseTalk.Common;
using EaseTalk.Common.Windows;
using ErenLib.Extensions;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    internal class ShortcutTreeviewController : TreeViewController
    {
        private string _catalogHeaderCache;
        private string _catalogHeaderCacheOriText;

        public ShortcutTreeviewController(string dbAccount, string seller) : base(typeof(ShortcutCatalogEntity), typeof(ShortcutEntity), dbAccount, seller) { }

        public override void CreateCatalog(EaseTalkTreeNode node,Window owner, Action<EaseTalkTreeNode?> callback, object hint=null)
        {
            // The new catalog's parent is the selected node's EntityId. orgName is null, so the
            // dialog has no prefilled text and no unchanged name is exempt from the duplicate
            // check.
            OnCreateOrRenameCatalog(node.EntityId, owner, null, (name) =>
            {
                ShortcutCatalogEntity? ent = null;
                if (!name.xIsNullOrEmptyOrSpace())
                {
                    ent = EntityHelper.Create<ShortcutCatalogEntity>(DbAccount);
                    ent.ParentId = node.EntityId;
                    ent.Name = name;
                }
                // The callback is always invoked. A blank or whitespace-only name such as "  "
                // yields null instead of an entity.
                callback(ent);
            });
        }

        void OnCreateOrRenameCatalog(string parentId,Window owner,string orgName,Action<string?> action)
        {
            string? old = orgName;
            WndInput.MyShow(UIText.NewCatalog, UIText.CreateTipInput, action, old, null, (s) =>
            {
                string? reason = null;
                if (s.xIsNullOrEmptyOrSpace())
                {
                    reason = UIText.EmptyInputNotAllowed;
                }
                else if(s!=old && DbAccessor.CatalogDirectoryNameFresh(parentId,s))
                {
                    // The s!=old test lets a rename keep its current name without being reported
                    // as a duplicate.
                    reason = UIText.NameAlreadyExits;
                }
                return reason;
            },owner, false);
        }

        public override void RenameCatalog(EaseTalkTreeNode node, Window owner, Action<EaseTalkTreeNode?> callback)
        {
            var cat = node as ShortcutCatalogEntity;
            // Rename checks names under the catalog's own ParentId, so the comparison is against
            // its siblings.
            OnCreateOrRenameCatalog(node.ParentId,owner, cat.Name, (name) =>
            {
                if (!name.xIsNullOrEmptyOrSpace())
                {
                    cat.Name = name;
                }
                else
                {
                    // Setting cat to null makes the callback receive null instead of the unchanged
                    // entity.
                    cat = null;
                }
                callback(cat);
            });
        }

        public override void CreateEntity(EaseTalkTreeNode node, Window owner,Action<EaseTalkTreeNode?> callback, object hint = null)
        {
           WndShortcutEditor.CreateNew(node.EntityId, DbAccount, Seller, owner, callback);
        }

        public override void  EditEntity(EaseTalkTreeNode node, Window owner, Action<EaseTalkTreeNode?> callback)
        {
            WndShortcutEditor.Edit(node as ShortcutEntity, Seller, DbAccount,owner, callback);
        }

        public override string CatalogHeader(EaseTalkTreeNode node)
        {
            // Both \r and \n become "\\n", so "a\r\nb" is shown as "a\\n\\nb".
            return (node as ShortcutCatalogEntity).Name.Replace("\n", "\\n").Replace("\r", "\\n");
        }

        public override string EntityHeader(EaseTalkTreeNode node)
        {
            var s = node as ShortcutEntity;
            var str = "";
            if (s is not null) 
            {
                // An entry with an empty Title is labelled by its Text instead.
                if (string.IsNullOrEmpty(s.Title))
                {
                    str = s.Text;
                }
                else
                {
                    str = s.Title;
                }
            }
            return str.Replace("\n", "\\n").Replace("\r", "\\n");
        }

        public override string EntityTips(EaseTalkTreeNode node)
        {
            var ent=node as ShortcutEntity;
            var s = ent.Code;
            return s.Replace("\n", "\\n").Replace("\r", "\\n").Trim();
        }

        public override string CatalogIconImage()
        {
            return "\uE8B7";
        }

        public override string EntityIcon(EaseTalkTreeNode node)
        {
            return (node as ShortcutEntity).ImageName;
        }
    }
}
