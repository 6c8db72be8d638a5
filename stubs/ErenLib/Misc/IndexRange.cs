// Stand-in for the maker's ErenLib (not to be had): a range of a text given by start and length.
namespace ErenLib.Misc
{
    public class IndexRange
    {
        public IndexRange(int start, int length)
        {
            Start = start;
            Length = length;
        }

        public int Start { get; set; }

        public int Length { get; set; }

        /// <summary>Exclusive end: the index right after the range.</summary>
        public int NextStart => Start + Length;

        public override string ToString() => "[" + Start + "," + NextStart + ")";
    }
}
