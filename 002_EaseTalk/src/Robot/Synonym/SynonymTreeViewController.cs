/*
 * Supplies the synonym tree view with node text and with the create and edit flows for catalogs
 * and synonym items, backed by a SynonymDbAccessor for the given account. Catalogs are named
 * through a shared input dialog that validates the text and rejects a name already used under the
 * same parent, while items are handed to WndSynonymEditor. Catalog create and edit report their
 * result through the callback and pass null when nothing should be saved, including when the
 * seller lacks permission.
 */
using System;
using System.Windows;

using EaseTalk.Common;
using EaseTalk.Common.TreeviewHelper;

using EaseTalkClientServerShare.Entity;

using ErenLib.Extensions;

namespace EaseTalk.Robot.Synonym
{
    internal class SynonymTreeViewController : TreeViewController
    {
        public SynonymTreeViewController(string dbAccount, string seller) : base(new SynonymDbAccessor(dbAccount), seller) { }
        private void WndShowInput(string parentId, Window owner, string old, Action<string> callback)
        {
            // The validator returns null when neither check fails, else a hint; an unchanged name
            // (a == old) skips the duplicate lookup, so keeping a catalog's own name is not
            // reported as a clash.
            Common.Windows.WndInput.MyShow("正则表达式", "表达式:", callback, old, null, a => {
                string hint = null;
                if (a.xIsNullOrEmptyOrSpace())
                {
                    hint = "内容不能为空!";
                }
                else if (a != old)
                {
                    //同一分类中有重名的不允许保存
                    if (DbAccessor.CatalogDirectoryNameFresh(parentId, a))
                    {
                        hint = "与其他同义词库名称重复!";
                    }
                }
                return hint;
            }, owner);
        }

        /// <summary>
        /// Callers must pass a node of the matching entity type: otherwise the as-cast yields null
        /// and the member access throws NullReferenceException.
        /// </summary>
        public override string GetCatalogName(EaseTalkTreeNode node)
        {
            return (node as SynonymCatalogEntity).Name;
        }
        public override string GetItemContent(EaseTalkTreeNode node)
        {
            return (node as SynonymEntity).Content;
        }
        public override string GetItemMeaning(EaseTalkTreeNode node)
        {
            return (node as SynonymEntity).Meaning;
        }

        public override string GetTitle()
        {
            return "正则表达式";
        }

        /// <summary>
        /// Renames the catalog node in place and passes that same node back; the callback gets null
        /// when permission is denied, the new name is blank, or it equals the old one.
        /// </summary>
        public override void EditCatalog(EaseTalkTreeNode node, Window owner, Action<EaseTalkTreeNode> callback)
        {
            if (QnHelper.Auth.CheckPermission(Seller))
            {
                SynonymCatalogEntity cat = node as SynonymCatalogEntity;
                WndShowInput(node.ParentId, owner, (cat as SynonymCatalogEntity).Name, a => {
                    if (!a.xIsNullOrEmptyOrSpace() && (cat as SynonymCatalogEntity).Name != a)
                    {
                        //只更新分类名称
                        (cat as SynonymCatalogEntity).Name = a;
                    }
                    else
                    {
                        cat = null;
                    }
                    callback(cat);
                });
            }
            else
            {
                callback(null);
            }
        }

        public override void EditItem(EaseTalkTreeNode node, Window owner, Action<EaseTalkTreeNode> callback)
        {
            WndSynonymEditor.Edit(node as SynonymEntity, owner, DbAccount, Seller, callback);
        }

        /// <summary>
        /// The new catalog is created for DbAccount under parent.EntityId, which is also the scope
        /// of the duplicate-name check; blank input or denied permission yields null.
        /// </summary>
        public override void CreateCatalog(EaseTalkTreeNode parent, Window owner, Action<EaseTalkTreeNode> callback, object other = null)
        {
            if (QnHelper.Auth.CheckPermission(Seller))
            {
                WndShowInput(parent.EntityId, owner, null, a => {
                    SynonymCatalogEntity cat = null;
                    if (!a.xIsNullOrEmptyOrSpace())
                    {
                        cat = EntityHelper.Create<SynonymCatalogEntity>(DbAccount);
                        cat.ParentId = parent.EntityId;
                        (cat as SynonymCatalogEntity).Name = a;
                    }
                    callback(cat);
                });
            }
            else
            {
                callback(null);
            }
        }

        public override void CreateItem(EaseTalkTreeNode parent, Window owner, Action<EaseTalkTreeNode> callback, object other = null)
        {
            // The other argument is forwarded unchanged to the editor window along with the parent
            // id.
            WndSynonymEditor.CreateNew(parent.EntityId, DbAccount, Seller, owner, other, callback);
        }

        public override string GetTips(EaseTalkTreeNode node)
        {
            return null;
        }

    }
}
