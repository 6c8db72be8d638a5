using System;
using EaseTalk.Common;
using ErenLib;
using ErenLib.Misc;
using EaseTalk.FenraTro.ChromeDebugger.Helper;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    public partial class ChatDesk
    {
        /// <summary>
        /// Opens a page for the seller. The chat client's own browser is the host's part, which is
        /// not rebuilt here, so the page opens in the default browser.
        /// </summary>
        public void OpenUrl(string url)
        {
            Log.Info("ChatDesk.OpenUrl for " + Seller + ": " + url);
            Util.Nav(url);
        }

        /// <summary>
        /// Opens the order lookup page (查单) for the buyer: in the chat client's workbench when the
        /// lookup mode (Params.ChaDang.UseQnWorkbench) says so, else in the browser. The workbench is
        /// the host's part, which is not rebuilt here, so opening the page there is only logged.
        /// </summary>
        public void GoToChaGPCont(string url)
        {
            if (Params.ChaDang.UseQnWorkbench)
            {
                Log.Info("ChatDesk.GoToChaGPCont in the workbench for " + Seller + ": " + url);
            }
            else
            {
                OpenUrl(url);
            }
        }

        private EventHandler<BuyerChangedEventArgs> _evBuyerChanged;

        private NoReEnterTimer _buyerWatcher;

        private string _watchedBuyer;

        /// <summary>
        /// Raised (on a pool thread) when the desk's current buyer changes. The buyer is read from
        /// the chat window every 500 ms from the first listener on; so is the input box, whose
        /// typed commands then run.
        /// </summary>
        public event EventHandler<BuyerChangedEventArgs> EvBuyerChanged
        {
            add
            {
                lock (this)
                {
                    _evBuyerChanged += value;
                    if (_buyerWatcher == null)
                    {
                        _watchedBuyer = Buyer;
                        _buyerWatcher = new NoReEnterTimer(() =>
                        {
                            WatchBuyer();
                            Editor.WatchCommand();
                        }, 500, 500);
                    }
                }
            }
            remove
            {
                lock (this)
                {
                    _evBuyerChanged -= value;
                }
            }
        }

        private void WatchBuyer()
        {
            string buyer = Buyer;
            if (buyer == _watchedBuyer) return;
            var e = new BuyerChangedEventArgs { Buyer = buyer, OldBuyer = _watchedBuyer };
            _watchedBuyer = buyer;
            _evBuyerChanged?.Invoke(this, e);
        }

        /// <summary>The desk's top window (the enterprise window, else the seller's chat window) is minimized.</summary>
        public bool IsRootMinimized
        {
            get
            {
                var seller = LoginedSeller;
                return seller != null && WinApi.IsMinimized(seller.RootHwnd != 0 ? seller.RootHwnd : seller.SellerHwnd);
            }
        }

        /// <summary>
        /// Opens a section (板块) of the chat client's seller workbench, e.g. "物流工具". The
        /// workbench is the host's part, which is not rebuilt here, so it is only logged.
        /// </summary>
        public void NavToBankuai(string bankuai)
        {
            Log.Info("ChatDesk.NavToBankuai for " + Seller + ": " + bankuai);
        }

        /// <summary>
        /// Clicks the text (a goods link, a SKU line) in the chat client's page beside the chat.
        /// The page is the host's part, which is not rebuilt here, so it is only logged.
        /// </summary>
        public void xClickInPage(string text)
        {
            Log.Info("ChatDesk.xClickInPage for " + Seller + ": " + text);
        }
    }
}
