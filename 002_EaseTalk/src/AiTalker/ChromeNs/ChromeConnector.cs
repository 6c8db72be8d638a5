using System;
using EaseTalk.FenraTro.ChatDeskNs;
using ErenLib;

namespace AiTalker.ChromeNs
{
    /// <summary>
    /// Connects a desk to one page of the chat client's embedded Chrome, whose debugger listens
    /// on port of this machine. A subclass picks the page in CreateChromeOperator; when the page's
    /// session closes, ChromOp is dropped and EvClosed is raised.
    /// </summary>
    public abstract class ChromeConnector
    {
        private const string TAG = "ChromeConnector";

        event EventHandler<ChromeAdapterEventArgs> EvClosed;

        readonly string _title;

        public ChromeOperator ChromOp { get; private set; }

        public bool IsChromeOk => ChromOp != null;

        protected ChromeConnector(ChatDesk desk, int port, string title)
        {
            _title = title;
            Connect(port);
        }

        /// <summary>A connector not yet connected: Connect gives it its port.</summary>
        protected ChromeConnector()
        {
            _title = GetType().Name;
        }

        /// <summary>Connects to the debugger on port of this machine; IsChromeOk tells if it worked.</summary>
        public void Connect(int port)
        {
            var url = "http://127.0.0.1:" + port;
            try
            {
                ChromOp = CreateChromeOperator(url);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, _title + ": no page at " + url, TAG);
            }
            if (ChromOp != null)
                ChromOp.Session.Closed += Session_Closed;
        }

        /// <summary>Opens the page of url (http://127.0.0.1:port); null when it is not there.</summary>
        protected abstract ChromeOperator CreateChromeOperator(string url);

        public void AddHandler_EvClosed(EventHandler<ChromeAdapterEventArgs> h)
        {
            EvClosed += h;
        }

        public void RemoveHandler_EvClosed(EventHandler<ChromeAdapterEventArgs> h)
        {
            EvClosed -= h;
        }

        void Session_Closed(object sender, EventArgs e)
        {
            ChromOp = null;
            Log.Info(_title + ": chrome page closed", TAG);
            EvClosed?.Invoke(this, new ChromeAdapterEventArgs { Title = _title });
        }
    }
}
