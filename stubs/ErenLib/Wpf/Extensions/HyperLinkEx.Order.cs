// Stand-in for the maker's ErenLib (not to be had): clicking a hyperlink from code.
using System.Windows;
using System.Windows.Documents;

namespace ErenLib.Wpf.Extensions
{
    public static partial class HyperLinkEx
    {
        /// <summary>Raises the hyperlink's Click as a user's click would.</summary>
        public static void xPerformClick(this Hyperlink link)
        {
            link.RaiseEvent(new RoutedEventArgs(Hyperlink.ClickEvent, link));
        }
    }
}
