using System.Drawing;
using EaseTalk.FenraTro.ChatDeskNs.Automators;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    public partial class ChatDesk
    {
        private LoginedSeller _loginedSeller;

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
    }
}
