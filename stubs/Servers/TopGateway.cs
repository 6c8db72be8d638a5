using System.Net;

namespace Servers
{
    public class TopGateway
    {
        private readonly string _dataDir;

        public TopGateway(string dataDir)
        {
            _dataDir = dataDir;
        }

        public void Handle(HttpListenerContext ctx)
        {
            ctx.Response.StatusCode = 404;
        }
    }
}
