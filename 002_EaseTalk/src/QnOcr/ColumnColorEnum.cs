namespace EaseTalk.QnOcr
{
    /// <summary>The colours found in one pixel column of the chat image (ColumnColorInfo).</summary>
    internal enum ColumnColorEnum
    {
        /// <summary>Only the background colour.</summary>
        AllBgColor,
        /// <summary>The background and one other colour (text).</summary>
        OneColorOtherThanBgColor,
        /// <summary>Several colours besides the background (a picture).</summary>
        MultiColors
    }
}
