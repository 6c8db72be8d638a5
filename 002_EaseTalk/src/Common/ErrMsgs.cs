namespace EaseTalk.Common
{
    /// <summary>Messages of input checks.</summary>
    public static class ErrMsgs
    {
        public const string 空 = "不能为空";
    }
}
