// Stand-in for the maker's ErenLib (not to be had): a text block made from a formatted text.
using System.Windows.Controls;

namespace ErenLib.Wpf.Extensions
{
    public static partial class TextBlockEx
    {
        /// <summary>A text block starting with the formatted text.</summary>
        public static TextBlock Create(this string format, params object[] args)
        {
            var tb = new TextBlock();
            tb.xAppendText(args.Length == 0 ? format : string.Format(format, args));
            return tb;
        }
    }
}
