using System;
using System.Linq;
using System.Windows;

namespace EaseTalk.Common.Windows
{
    public partial class EtWindow
    {
        /// <summary>
        /// Brings forward the open window of type T for exactly this seller nick, or makes one with
        /// create and shows it over owner (modally when isModal).
        /// </summary>
        public static T ShowSameNickOneInstance<T>(string seller, Func<T> create, Window owner = null, bool isModal = false) where T : EtWindow
        {
            var wnd = Application.Current?.Windows.OfType<T>().FirstOrDefault(w => w.Seller == seller);
            if (wnd == null)
            {
                wnd = create();
                wnd.ShowWnd(seller, owner, null, isModal);
                return wnd;
            }
            if (wnd.WindowState == WindowState.Minimized) wnd.WindowState = WindowState.Normal;
            wnd.Activate();
            return wnd;
        }

        /// <summary>Tells the user to type the question to test first.</summary>
        protected void WarnEmptyTestQuestion()
        {
            MsgBox.Warn("请输入要测试的问题。");
        }

        /// <summary>The help page of the V2 rule samples (a HelpManager key).</summary>
        protected static string HtmlOfSamples()
        {
            return "robotV2_samples";
        }
    }
}
