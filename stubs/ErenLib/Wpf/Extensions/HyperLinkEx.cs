// Stand-in for the maker's ErenLib (not to be had): making a hyperlink.
using System.Windows;
using System.Windows.Documents;

namespace ErenLib.Wpf.Extensions
{
    public static partial class HyperLinkEx
    {
        /// <summary>A hyperlink showing the text, with an optional click handler and tag.</summary>
        public static Hyperlink Create(string text, RoutedEventHandler onClick = null, object tag = null)
        {
            var link = new Hyperlink(new Run(text)) { Tag = tag };
            if (onClick != null) link.Click += onClick;
            return link;
        }
    }
}
