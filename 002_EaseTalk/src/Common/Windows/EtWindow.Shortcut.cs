using System;
using System.Windows;

namespace EaseTalk.Common.Windows
{
    public partial class EtWindow
    {
        /// <summary>Shows the window for the seller over owner, modally or not; onClosed runs when it is closed.</summary>
        public void MyShow(string seller, Window owner, Action onClosed, bool isModal)
        {
            ShowWnd(seller, owner, onClosed, isModal);
        }
    }
}
