using System;
using ErenLib;
using Newtonsoft.Json;

namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// Base of every DB entity: identity, owning account, tombstone flag and modify tick. A
    /// read-only entity (the cached copy) refuses SetValue; Clone gives an independent copy.
    /// </summary>
    public abstract class EaseTalkEntityBase : ISynableEntity, IAccountEntity
    {
        public string EntityId { get; set; }

        public string DbAccount { get; set; }

        public bool IsDeleted { get; set; }

        public long ModifyTick { get; set; }

        [JsonIgnore]
        public bool IsReadOnly { get; private set; }

        public void SetReadOnly(bool isReadOnly)
        {
            IsReadOnly = isReadOnly;
        }

        protected void SetValue<T>(ref T field, T value)
        {
            Util.Assert(!IsReadOnly, "read-only entity " + GetType().Name + " " + EntityId);
            field = value;
        }

        public EaseTalkEntityBase Clone(bool isReadOnly)
        {
            var copy = Util.Clone(this);
            copy.IsReadOnly = isReadOnly;
            return copy;
        }

        public T Clone<T>(bool isReadOnly) where T : EaseTalkEntityBase
        {
            return (T)Clone(isReadOnly);
        }
    }
}
