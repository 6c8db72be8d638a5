// Stand-in for the maker's ErenLib (not to be had): reading a combo box's choice.
using System.Windows.Controls;

namespace ErenLib.Wpf.Extensions
{
    public static partial class ComboBoxEx
    {
        /// <summary>Text of the selected item (a ComboBoxItem's content or the item itself); "" with none.</summary>
        public static string xGetSelectedItemText(this ComboBox cb)
        {
            var item = cb.SelectedItem;
            if (item is ComboBoxItem cbi) item = cbi.Content;
            return item?.ToString() ?? "";
        }
    }
}
