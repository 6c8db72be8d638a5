// Stand-in for the maker's ErenLib (not to be had): appending a link to a text block.
using System.Windows.Controls;
using System.Windows.Documents;

namespace ErenLib.Wpf.Extensions
{
    public static partial class TextBlockEx
    {
        /// <summary>Appends a hyperlink showing text and returns it, for the caller to wire its Click.</summary>
        public static Hyperlink xAppendHyperlink(this TextBlock tb, string text)
        {
            var link = new Hyperlink(new Run(text));
            tb.Inlines.Add(link);
            return link;
        }
    }
}
