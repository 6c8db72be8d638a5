// Stand-in for the maker's ErenLib (not to be had): a WebClient with a request timeout.
using System;
using System.Net;

namespace ErenLib.Net
{
    public class MyWebClient : WebClient
    {
        private readonly int _timeoutMs;

        public MyWebClient(int timeoutMs)
        {
            _timeoutMs = timeoutMs;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var req = base.GetWebRequest(address);
            req.Timeout = _timeoutMs;
            return req;
        }
    }
}
