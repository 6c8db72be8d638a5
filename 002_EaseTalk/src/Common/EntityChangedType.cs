namespace EaseTalk.Common
{
    /// <summary>
    /// 数据库记录变化类型
    /// </summary>
    public enum EntityChangedType
    {
        New,
        Modify,
        Delete
    }
}
