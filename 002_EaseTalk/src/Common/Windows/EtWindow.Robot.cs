using System;
using System.Linq;
using System.Windows;
using EaseTalkClientServerShare;

namespace EaseTalk.Common.Windows
{
    public partial class EtWindow
    {
        /// <summary>The open window of type T working for the seller's shop, or null.</summary>
        public static T FindSameShopWindow<T>(string seller) where T : EtWindow
        {
            return Application.Current?.Windows.OfType<T>().FirstOrDefault(w => TbNickHelper.IsSameShopAccount(w.Seller, seller));
        }

        /// <summary>
        /// Shows the window modally for the seller, over owner; onClosed gets the dialog result.
        /// </summary>
        /// <param name="unknownFlag">Meaning in the original unknown; not used.</param>
        public bool? ShowDialogFor(string seller, Window owner, Action<bool?> onClosed = null, bool unknownFlag = false)
        {
            var result = ShowDialogEx(owner, seller);
            onClosed?.Invoke(result);
            return result;
        }

        /// <summary>Shows the window for the seller over owner, modally or not; onClosed runs when it is closed.</summary>
        public void ShowWnd(string seller, Window owner, Action onClosed, bool isModal)
        {
            Seller = seller;
            if (owner != null && owner != this) Owner = owner;
            if (onClosed != null) Closed += (s, e) => onClosed();
            if (isModal) ShowDialog();
            else Show();
        }

        public void ShowV2(string seller, Window owner, Action onClosed, bool isModal) => ShowWnd(seller, owner, onClosed, isModal);

        public bool? InitByDlgResult(string seller, Window owner, Action<bool?> onClosed, bool unknownFlag) => ShowDialogFor(seller, owner, onClosed, unknownFlag);

        /// <summary>Shows the window for the seller over owner, without blocking it.</summary>
        public void MyShow(string seller, Window owner)
        {
            ShowWnd(seller, owner, null, false);
        }

        /// <summary>Shows the window modally for the seller, centred over owner; onClosed runs when it is closed.</summary>
        public void SetSellerAndModalPositionInit(string seller, Window owner, Action onClosed)
        {
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            ShowWnd(seller, owner, onClosed, true);
        }

        /// <summary>Shows the window modally for the seller, at the mouse; onClosed runs when it is closed.</summary>
        public void ShowDialogNearMouse(string seller, Window owner, Action onClosed)
        {
            var mouse = System.Windows.Forms.Control.MousePosition;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = mouse.X;
            Top = mouse.Y;
            ShowWnd(seller, owner, onClosed, true);
        }

        /// <summary>Tells the user that the input has errors and cannot be saved.</summary>
        protected void cannot_submit()
        {
            alert("输入有误，请改正标红的内容后再提交", null);
        }

        /// <summary>Tells the user that a question is to be typed first.</summary>
        protected void TipWarn()
        {
            alert("请输入问题", null);
        }

        protected void alert(string msg, string title)
        {
            MsgBox.ShowError(msg, title, this);
        }

        protected void myShowError(string msg, string title)
        {
            MsgBox.ShowError(msg, title, this);
        }
    }
}
