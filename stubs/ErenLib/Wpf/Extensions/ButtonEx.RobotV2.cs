// Stand-in for the maker's ErenLib (not to be had): the name the V2 rule selector uses for
// clicking a button from code.
using System.Windows.Controls;

namespace ErenLib.Wpf.Extensions
{
    public static partial class ButtonEx
    {
        public static void PerformClick(this Button btn) => btn.xPerformClick();
    }
}
