using System.Net;

namespace Servers
{
    public class ProductServer
    {
        private readonly string _dataDir;

        public ProductServer(string dataDir)
        {
            _dataDir = dataDir;
        }

        public void Handle(HttpListenerContext ctx)
        {
            ctx.Response.StatusCode = 404;
        }
    }
}
