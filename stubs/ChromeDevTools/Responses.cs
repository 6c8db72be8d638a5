// Stand-in for the MasterDevs.ChromeDevTools client (not to be had): the reply types of the
// DevTools protocol. A reply is {"id":n,"result":{...}} or {"id":n,"error":{"code":c,"message":m}}.
namespace MasterDevs.ChromeDevTools
{
    public interface ICommandResponse
    {
        long Id { get; }
        string Method { get; }
    }

    public class CommandResponse<T> : ICommandResponse
    {
        public long Id { get; set; }
        public string Method { get; set; }
        public T Result { get; set; }
    }

    public class ErrorResponse : ICommandResponse
    {
        public long Id { get; set; }
        public string Method { get; set; }
        public Error Error { get; set; }
    }

    public class Error
    {
        public long Code { get; set; }
        public string Message { get; set; }
    }
}
