using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators
{
    /// <summary>
    /// Finds the seller accounts logged in to the chat client (Qianniu, process AliWorkbench) from
    /// its windows; each client version's layout has its own subclass.
    /// </summary>
    internal abstract class QnAccountFinder
    {
        private const string QnProcessName = "AliWorkbench";

        /// <summary>
        /// A seller's chat window has the seller nick for its title (as DeskScanner reads it): the
        /// pattern takes the title without its surrounding spaces.
        /// </summary>
        public virtual string ChatWindowTitlePattern => @"\S(?:.*\S)?";

        /// <summary>The logged-in sellers by name.</summary>
        public abstract Dictionary<string, LoginedSeller> GetLoginedSellers();

        /// <summary>The ids of the chat client's running processes.</summary>
        public static HashSet<int> GetPidHsetDict()
        {
            return new HashSet<int>(Process.GetProcessesByName(QnProcessName).Select(p => p.Id));
        }

        /// <summary>The process's main window, the root its seller windows are found under (0 when it has none).</summary>
        public static int GetProductRoot(int pid)
        {
            return (int)Process.GetProcessById(pid).MainWindowHandle;
        }

        /// <summary>
        /// A seller window's nick (its trimmed title) and the process it belongs to; false when the
        /// window has no title.
        /// </summary>
        protected static bool GetSellerNickAndPid(int hwnd, out string nick, out int pid)
        {
            nick = WinApi.GetText(hwnd).Trim();
            pid = WinApi.GetPidOfWindow(hwnd);
            return nick.Length > 0;
        }

        /// <summary>
        /// Whether the enterprise window shows the seller panel beside its tab bar. The layouts
        /// before 7.35.80 have no such panel.
        /// </summary>
        protected virtual bool AeCloseVisible(int aeFcsHwnd)
        {
            return false;
        }
    }
}
