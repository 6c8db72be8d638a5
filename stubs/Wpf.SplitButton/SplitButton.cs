// Stand-in for the Wpf.SplitButton control library (not served here): a button whose context
// menu is its drop-down part.
using System.Windows.Controls;

namespace Wpf.Controls
{
    public class SplitButton : Button
    {
        public SplitButton()
        {
            MouseRightButtonUp += (s, e) =>
            {
                if (ContextMenu != null) ContextMenu.IsOpen = true;
            };
        }
    }
}
