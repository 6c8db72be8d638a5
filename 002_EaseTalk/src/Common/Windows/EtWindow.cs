using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using EaseTalkClientServerShare;
using ErenLib;

namespace EaseTalk.Common.Windows
{
    /// <summary>
    /// Base of the program's windows: each is opened for a seller (Seller), and some are kept to
    /// one open window per shop.
    /// </summary>
    public partial class EtWindow : Window
    {
        /// <summary>The seller (chat account) the window works for.</summary>
        public string Seller { get; set; }

        /// <summary>Opens a help page in the browser, at anchor when one is given.</summary>
        public void OpenHelp(string url, string anchor)
        {
            try
            {
                Process.Start(string.IsNullOrEmpty(anchor) ? url : url + "#" + anchor);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>Shows the window modally for seller, over owner when one is given.</summary>
        /// <param name="unknownFlag">Meaning in the original unknown; not used.</param>
        public bool? ShowDialogEx(Window owner = null, string seller = null, bool unknownFlag = true)
        {
            if (owner != null) Owner = owner;
            if (seller != null) Seller = seller;
            return ShowDialog();
        }

        /// <summary>
        /// Brings forward the open window of type T for the seller's shop, or makes one (with
        /// create, or T's default constructor) for seller and shows it.
        /// </summary>
        public static T ShowSameShopOneInstance<T>(string seller, Func<T> create, Window owner) where T : EtWindow
        {
            var wnd = Application.Current?.Windows.OfType<T>().FirstOrDefault(w => TbNickHelper.IsSameShopAccount(w.Seller, seller));
            if (wnd == null)
            {
                wnd = create != null ? create() : Activator.CreateInstance<T>();
                wnd.Seller = seller;
                if (owner != null) wnd.Owner = owner;
                wnd.Show();
            }
            if (wnd.WindowState == WindowState.Minimized) wnd.WindowState = WindowState.Normal;
            wnd.Activate();
            return wnd;
        }
    }
}
