// Stand-in for the maker's ErenLib (not to be had): the pager by page count, as the goods and
// knowledge lists call it.
namespace ErenLib.Wpf.Controls
{
    public partial class CtlPager
    {
        /// <summary>pageCount pages, the first turned to at once.</summary>
        public void Init(int pageCount) => Init(pageCount, 1, true);

        /// <summary>pageCount pages; with autoTurn page pageNo is turned to at once.</summary>
        public void Init(int pageCount, bool autoTurn, int pageNo) => Init(pageCount, 1, autoTurn, pageNo);
    }
}
