// Stand-in for the maker's ErenLib (not to be had): finding an item of a context menu.
using System.Windows.Controls;

namespace ErenLib.Wpf.Extensions
{
    public static partial class ContextMenuEx
    {
        /// <summary>The first menu item, at any depth, with that Name; null when none has it.</summary>
        public static MenuItem xGetMenuItemByName(this ContextMenu menu, string name)
        {
            return Find(menu, x => x.Name == name);
        }

        /// <summary>The first menu item, at any depth, whose Tag equals tag; null when none has it.</summary>
        public static MenuItem xGetMenuItemByTag(this ContextMenu menu, object tag)
        {
            return Find(menu, x => Equals(x.Tag, tag));
        }

        private static MenuItem Find(ItemsControl parent, System.Predicate<MenuItem> match)
        {
            foreach (var item in parent.Items)
            {
                if (item is MenuItem mi)
                {
                    if (match(mi)) return mi;
                    var found = Find(mi, match);
                    if (found != null) return found;
                }
            }
            return null;
        }
    }
}
