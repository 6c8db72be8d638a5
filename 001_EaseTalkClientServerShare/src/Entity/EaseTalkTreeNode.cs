/*
 * Base for synced entities arranged as a tree through linked ids: each node names its parent and
 * its previous and next siblings. Every link setter goes through SetValue, as other synced entity
 * properties do, so link edits follow the same change path as other fields.
 */
using EaseTalkClientServerShare.Entity;
namespace EaseTalkClientServerShare.Entity
{
    public class EaseTalkTreeNode:EaseTalkEntityBase,ITreeNodeEntity
    {
        private string _nextId;

        public string NextId
        {
            get { return _nextId; }
            set { SetValue(ref _nextId, value); }
        }

        private string _parentId;

        public string ParentId
        {
            get { return _parentId; }
            set { SetValue(ref _parentId, value); }
        }

        private string _prevId;

        public string PrevId
        {
            get { return _prevId; }
            set { SetValue(ref _prevId, value); }
        }



        /// <summary>
        /// Copies the base id, account, deleted flag and ModifyTick, then the three link ids, from
        /// another node; fields added by derived types are not copied. The links are assigned
        /// through the properties, so each one passes through SetValue.
        /// </summary>
        public void CopyTreeNodeDataFrom(EaseTalkTreeNode bak)
        {
            base.DbAccount= bak.DbAccount;
            base.EntityId = bak.EntityId;
            base.IsDeleted = bak.IsDeleted;
            base.ModifyTick = bak.ModifyTick;

            this.NextId = bak.NextId;
            this.ParentId = bak.ParentId;
            this.PrevId= bak.PrevId;
            


        }
    }
}
