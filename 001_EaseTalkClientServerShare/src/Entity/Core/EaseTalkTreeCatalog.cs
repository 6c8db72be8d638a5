/*
 * Defines a tree node that carries a required name. Writes go through the base SetValue, and the
 * property's name is also exposed as a string.
 */
using ErenLib.Db.Sqlite;
using EaseTalkClientServerShare.Entity.Core;

namespace EaseTalkClientServerShare.Entity.Core
{
    /// <summary>
    /// 目录（文件夹）
    /// </summary>
    public class EaseTalkTreeCatalog : EaseTalkTreeNode
    {
        #region 属性 Name
        string _name;

        /// <summary>
        /// 名称
        /// </summary>
        [NotNull]
        public string Name
        {
            get { return _name; }
            set { this.SetValue(ref _name, value); }
        }
        #endregion

        /// <summary>
        /// Returns "Name" via nameof, so renaming the property keeps callers that look it up by
        /// name in step.
        /// </summary>
        public static string GetNamePropertyName()
        {
            return nameof(Name);
        }
    }
}
