using System.Linq;
using EaseTalk.FenraTro.ChatDeskNs.Automators;

namespace EaseTalk.Common
{
    public static partial class QnHelper
    {
        /// <summary>
        /// Whether the running chat client is the enterprise one: a main window of it holds the
        /// SuperTabCtrl of the enterprise multi-seller window, as the account finders mark it.
        /// </summary>
        public static bool IsEnterprise()
        {
            var tabClue = new WinApi.WindowClue(WinApi.ClsNameEnum.SuperTabCtrl);
            return QnAccountFinder.GetPidHsetDict()
                .Select(QnAccountFinder.GetProductRoot)
                .Any(root => root != 0 && WinApi.FindWindowInSpiderWeb(root, tabClue) != 0);
        }
    }
}
