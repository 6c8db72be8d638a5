// Stand-in for the maker's ErenLib (not to be had): the pager by page count, as the robot's
// history tester calls it.
namespace ErenLib.Wpf.Controls
{
    public partial class CtlPager
    {
        /// <summary>pageCount pages; with autoTurn the first page is turned to at once.</summary>
        public void Init(int pageCount, bool autoTurn) => Init(pageCount, 1, autoTurn);
    }
}
