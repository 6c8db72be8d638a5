using System;
using System.Windows;

namespace EaseTalk.Common.Windows
{
    public partial class EtWindow
    {
        /// <summary>Shows the window modally for the seller over owner; onClosed runs when it is closed.</summary>
        /// <param name="unknownFlag">Meaning in the original unknown; not used.</param>
        public void ShowDialog(string seller, Window owner, Action onClosed, bool unknownFlag)
        {
            ShowWnd(seller, owner, onClosed, true);
        }
    }
}
