using System.Diagnostics;
using System.Drawing;
using EaseTalk.Common;
using EaseTalk.FenraTro.ChatDeskNs.Automators;
using EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    public partial class ChatDesk
    {
        private LoginedSeller _loginedSeller;

        private DeskAutomatorV6_07_00N _automator;

        private int _automatorHwnd;

        /// <summary>
        /// The seller's window as the account finder finds it by the seller nick, looked up again once
        /// that window has closed; null while the seller is not logged in.
        /// </summary>
        internal LoginedSeller LoginedSeller
        {
            get
            {
                if (_loginedSeller == null || !WinApi.IsWindow(_loginedSeller.SellerHwnd))
                {
                    QnAccountFinderFactory.Finder.GetLoginedSellers().TryGetValue(Seller, out _loginedSeller);
                }
                return _loginedSeller;
            }
        }

        /// <summary>The desk is one seller's page in the enterprise multi-seller window.</summary>
        public bool IsEnterpriseDesk => LoginedSeller?.RootHwnd > 0;

        /// <summary>Screen rectangle of the desk's top window: the enterprise window, else the seller's chat window.</summary>
        public Rectangle RootRect
        {
            get
            {
                var seller = LoginedSeller;
                if (seller == null) return Rectangle.Empty;
                return WinApi.GetRectangle(seller.RootHwnd != 0 ? seller.RootHwnd : seller.SellerHwnd);
            }
        }

        /// <summary>
        /// The automator of the desk's window for the running client version, made again when the
        /// seller's window changes; null while the seller is not logged in.
        /// </summary>
        public DeskAutomatorV6_07_00N Automator
        {
            get
            {
                var seller = LoginedSeller;
                if (seller == null) return null;
                if (_automator == null || _automatorHwnd != seller.SellerHwnd)
                {
                    var exePath = Process.GetProcessById(WinApi.GetPidOfWindow(seller.SellerHwnd)).MainModule.FileName;
                    var enterprise = seller.RootHwnd != 0 ? new HwndInfo(seller.RootHwnd, "enterprise window of " + Seller) : null;
                    _automator = DeskAutomatorFactory.Create(QnHelper.GetQnVersion(), new HwndInfo(seller.SellerHwnd, "desk of " + Seller), exePath, enterprise, this);
                    _automatorHwnd = seller.SellerHwnd;
                }
                return _automator;
            }
        }
    }
}
