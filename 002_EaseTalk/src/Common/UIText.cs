namespace EaseTalk.Common
{
    /// <summary>
    /// Texts of the input dialogs.
    /// </summary>
    public static class UIText
    {
        public const string NewCatalog = "新建分组";
        public const string CreateTipInput = "请输入分组名称：";
        public const string EmptyInputNotAllowed = "不能为空";
        public const string NameAlreadyExits = "同一分组下已有这个名称";
    }
}
