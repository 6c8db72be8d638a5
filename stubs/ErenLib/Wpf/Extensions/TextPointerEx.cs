// Stand-in for the maker's ErenLib (not to be had): moving through a document by characters.
using System.Windows.Documents;

namespace ErenLib.Wpf.Extensions
{
    public static partial class TextPointerEx
    {
        /// <summary>
        /// The position offset characters (of the text runs) after start, or the end of the
        /// document when the text is shorter.
        /// </summary>
        public static TextPointer GetPositionAtCharOffset(this TextPointer start, int offset, LogicalDirection direction)
        {
            int count = 0;
            for (var p = start; p != null; p = p.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (p.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    int len = p.GetTextRunLength(LogicalDirection.Forward);
                    if (count + len >= offset) return p.GetPositionAtOffset(offset - count, direction);
                    count += len;
                }
            }
            return start.DocumentEnd;
        }
    }
}
