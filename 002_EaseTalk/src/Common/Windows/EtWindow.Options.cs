using System;
using System.Windows;

namespace EaseTalk.Common.Windows
{
    public partial class EtWindow
    {
        /// <summary>Makes a new window with create for the seller key, shows it over owner without blocking, and returns it.</summary>
        public static T OpenNewWithEtWndHelper<T>(Func<T> create, string key, Window owner) where T : EtWindow
        {
            var wnd = create();
            wnd.Seller = key;
            if (owner != null) wnd.Owner = owner;
            wnd.Show();
            return wnd;
        }
    }
}
