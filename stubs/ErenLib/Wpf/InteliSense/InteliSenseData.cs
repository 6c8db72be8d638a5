// Stand-in for the maker's ErenLib (not to be had): one entry of an autocomplete list.
namespace ErenLib.Wpf.InteliSense
{
    public class InteliSenseData
    {
        /// <summary>The text shown and inserted.</summary>
        public string Text { get; set; }

        /// <summary>The caller's object behind the entry.</summary>
        public object Tag { get; set; }

        public object ToolTip { get; set; }

        /// <summary>The typed text the entry was offered for.</summary>
        public string InteliSenseFor { get; set; }

        public override string ToString() => Text;
    }
}
