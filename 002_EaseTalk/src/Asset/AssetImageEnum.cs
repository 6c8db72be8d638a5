namespace EaseTalk.Asset
{
    /// <summary>
    /// The embedded images; each name is the key of its image resource (AssetImageHelper).
    /// </summary>
    internal enum AssetImageEnum
    {
        imgOption,
        imgFlag0,
        imgFlag1,
        imgFlag2,
        imgFlag3,
        imgFlag4,
        imgFlag5
    }
}
