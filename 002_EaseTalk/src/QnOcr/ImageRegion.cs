namespace EaseTalk.QnOcr
{
    /// <summary>
    /// A rectangle of an image by pixel rows and columns; both ends are inside the region, so a
    /// region from row 0 to row 9 is 10 high.
    /// </summary>
    public class ImageRegion
    {
        public readonly int RowStart;
        public readonly int RowEnd;
        public readonly int ColumnStart;
        public readonly int ColumnEnd;

        public ImageRegion(int rowStart, int rowEnd, int columnStart, int columnEnd)
        {
            RowStart = rowStart;
            RowEnd = rowEnd;
            ColumnStart = columnStart;
            ColumnEnd = columnEnd;
        }

        /// <summary>From Tesseract's box, whose right and bottom edges (X2, Y2) lie just outside it.</summary>
        public ImageRegion(Tesseract.Rect rect)
            : this(rect.Y1, rect.Y2 - 1, rect.X1, rect.X2 - 1)
        {
        }

        public int Width => ColumnEnd - ColumnStart + 1;

        public int Height => RowEnd - RowStart + 1;

        public override string ToString()
        {
            return $"r{RowStart}-{RowEnd},c{ColumnStart}-{ColumnEnd}";
        }
    }
}
