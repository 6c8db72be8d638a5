/*
 * Stores a key-value pair as an entity. Key is marked NotNull and Value is not, and both setters
 * write through the base SetValue.
 */
using ErenLib.Db.Sqlite;
using EaseTalkClientServerShare.Entity.Core;

namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// 杂项实体
    /// </summary>
    public class HybridEntity : EaseTalkEntityBase
    {
        #region 属性 Key
        private string _key;

        [NotNull]
        public string Key
        {
            get { return this._key; }
            set { this.SetValue(ref _key, value); }
        }
        #endregion


        #region 属性 Value
        private string _value;

        /// <summary>
        /// Without the NotNull attribute that Key carries, Value may be left null.
        /// </summary>
        public string Value
        {
            get { return this._value; }
            set { this.SetValue(ref _value, value); }
        }
        #endregion

    }

}
