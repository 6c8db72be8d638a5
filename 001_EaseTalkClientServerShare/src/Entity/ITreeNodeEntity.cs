namespace EaseTalkClientServerShare.Entity {
    /// <summary>
    ///     提供树桩层级关联的实体，表示这个实体和它所有的嵌套者属于一组。
    /// </summary>
    public interface ITreeNodeEntity {
        /// <summary>
        ///     返回或者设置 父节点的ID
        /// </summary>
        string ParentId { get; set; }

        /// <summary>
        ///     返回或者设置 前面兄弟节点的ID(左边)
        /// </summary>
        string PrevId { get; set; }

        /// <summary>
        ///     返回或者设置 后面一个兄弟节点的ID(邻右)
        /// </summary>
        string NextId { get; set; }
    }
}
