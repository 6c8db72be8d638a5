namespace EaseTalk.QnOcr
{
    static partial class QnColRegionOcrCache
    {
        public partial class Key
        {
            /// <summary>The key of a text column: its tight region's size, back pixel count, darkest colour and row sums.</summary>
            public Key(ChatColRegion ccr)
                : this(ccr.TightRegion.Region.Width, ccr.TightRegion.Region.Height, ccr.TightRegion.BackPixelCount,
                      ccr.DarkMostColorExcepBackColor, ccr.TightRegion.RowBackSums)
            {
            }
        }
    }
}
