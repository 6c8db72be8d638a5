namespace EaseTalk.QnOcr
{
    /// <summary>What a column region of a chat row holds.</summary>
    public enum ColRegionTypeEnum
    {
        Background,
        Text,
        Image,
        Emoji,
        Other
    }
}
