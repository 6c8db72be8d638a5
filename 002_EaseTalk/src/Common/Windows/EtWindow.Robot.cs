using System;
using System.Linq;
using System.Windows;
using EaseTalkClientServerShare;

namespace EaseTalk.Common.Windows
{
    public partial class EtWindow
    {
        /// <summary>The open window of type T working for the seller's shop, or null.</summary>
        public static T JMGFKELKDHBHBIGJLONNHKOAOIDGIAJNNCOF<T>(string seller) where T : EtWindow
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
    }
}
