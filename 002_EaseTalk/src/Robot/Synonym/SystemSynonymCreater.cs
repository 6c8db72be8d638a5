/*
 * Seeds an account's synonym tree with built-in synonym data the first time it is needed. Under a
 * static lock, CreateIfNeed checks whether system synonyms exist, calls
 * DbSyner.SetUserEnabled(false), builds entities from the regex list and then the default list,
 * and chains the top-level ones as siblings under the root. It then links the last of them to the
 * first node read from the database for the root and saves the whole batch in one call. CreateData
 * walks the loaded data recursively, while CreateItem and CreateCatalog each create an entity and
 * wire its PrevId/NextId to the node before it.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using EaseTalkClientServerShare.Entity;

using EaseTalk.Common.Db;
using EaseTalk.Common;

using ErenLib.Extensions;

namespace EaseTalk.Robot.Synonym
{
    internal static class SystemSynonymCreater
    {
        static object synobj = new object();
        public static void CreateIfNeed(string dbAccount, SynonymDbAccessor dbAccessor)
        {
            // The check and the creation run inside one lock, so concurrent callers in this
            // process cannot interleave between IsFirst and the save.
            lock(synobj)
            {
                if (IsFirst(dbAccount))
                {
#region Create
                    DbSyner.SetUserEnabled(false);

                    var root = dbAccessor.Root as SynonymCatalogEntity;
                    // With no root nothing is created, but SetUserEnabled(true) below still runs.
                    if (root != null)
                    {
                        List<EaseTalkTreeNode> lst = new List<EaseTalkTreeNode>();
                        EaseTalkTreeNode previous = null;
                        // previous is threaded through both calls so the default list continues
                        // the chain begun by the regex list; afterwards it holds the last
                        // top-level node created.
                        lst.AddRange(Create1(root, ref previous));
                        lst.AddRange(Create2(root, ref previous));

                        ErenLib.Util.Assert(previous.ParentId == root.EntityId);
                        //最后对最后一个节点
                        var next = dbAccessor.ReadAllDescendantNodeFromDb(root.EntityId).FirstOrDefault();
                        if (next != null)
                        {
                            previous.NextId = next.EntityId;
                            next.PrevId = previous.EntityId;

                            lst.Add(next);
                        }

                        var lstSave = lst.ToArray();

                        // New and relinked entities are written in one call, in list order.
                        DbHelper.ExQueryEntitiesNoTransaction(lstSave);
                    }
                    DbSyner.SetUserEnabled(true);
#endregion
                }
            }
        }

        static bool IsFirst(string a)
        {
            return !SynonymEntityEx.IsSystemSynonymCreated(a);
        }

        static List<EaseTalkTreeNode> Create1(SynonymCatalogEntity root, ref EaseTalkTreeNode previous)
        {
            var lstData = SystemSynonymReader.LoadDefaultReSynons();
            return CreateData(lstData, root, ref previous);
        }

        /// <summary>
        /// Example: data [item A, catalog C{X, Y}, item B] gives A.Next=C, C.Next=B and X.Next=Y,
        /// returns A, C, X, Y, B in that order, and leaves previous at B.
        /// </summary>
        static List<EaseTalkTreeNode> CreateData(List<object> lstData, SynonymCatalogEntity root, ref EaseTalkTreeNode previous)
        {
            List<EaseTalkTreeNode> lst = new List<EaseTalkTreeNode>();
            foreach (var item in lstData)
            {
                if (item is SystemSynonymReader.Item)
                {
                    SystemSynonymReader.Item reItem = item as SystemSynonymReader.Item;
                    previous = CreateItem(reItem, root, previous);
                    lst.Add(previous);
                }
                else if (item is SystemSynonymReader.Catalog)
                {
                    SystemSynonymReader.Catalog reCatalog = item as SystemSynonymReader.Catalog;
                    var ss = CreateCatalog(reCatalog, root, previous);
                    previous = ss;
                    lst.Add(previous);

                    EaseTalkTreeNode pre = null;
                    // pre starts null so a catalog's children form their own chain with no PrevId
                    // on the first child, and the outer previous stays on the catalog.
                    lst.AddRange(CreateData(reCatalog.Children, previous as SynonymCatalogEntity, ref pre));
                }
            }

            return lst;
        }

        static SynonymCatalogEntity CreateCatalog(SystemSynonymReader.Catalog data,SynonymCatalogEntity parent, EaseTalkTreeNode previous)
        {
            SynonymCatalogEntity cat = EntityHelper.Create<SynonymCatalogEntity>(parent.DbAccount);
            cat.Name = data.Name;
            cat.ParentId = parent.EntityId;

            // When previous is null this node starts the chain, so PrevId keeps whatever
            // EntityHelper.Create assigned.
            if (previous != null)
            {
                cat.PrevId = previous.EntityId;
                previous.NextId = cat.EntityId;
            }

            //重置时间节点
            cat.ModifyTick = 0L;

            return cat;
        }
        
        static List<EaseTalkTreeNode> Create2(SynonymCatalogEntity root, ref EaseTalkTreeNode previous)
        {
            var lstData = SystemSynonymReader.LoadDefaultSynons();
            return CreateData(lstData, root, ref previous);

        }

        static SynonymEntity CreateItem(SystemSynonymReader.Item data, SynonymCatalogEntity parent, EaseTalkTreeNode previous)
        {
            SynonymEntity item = EntityHelper.Create<SynonymEntity>(parent.DbAccount);
            item.ParentId = parent.EntityId;
            if (previous != null)
            {
                item.PrevId = previous.EntityId;
                previous.NextId = item.EntityId;
            }

            // Meaning and Content pass through xToBanJiao before storing, while SynonymType is
            // copied unchanged.
            item.Meaning = data.Meaning.xToBanJiao();
            item.Content = data.Content.xToBanJiao();
            item.SynonymType = data.Type;

            ///重置时间节点
            item.ModifyTick = 0L;

            return item;
        }
    }
}
