// Stand-in for the MasterDevs.ChromeDevTools client (not to be had): Runtime.evaluate, which runs
// a script in the page.
using Newtonsoft.Json.Linq;

namespace MasterDevs.ChromeDevTools.Protocol.Runtime
{
    [Command("Runtime.evaluate")]
    public class EvaluateCommand
    {
        public string Expression { get; set; }
        public bool ReturnByValue { get; set; }
    }

    public class EvaluateCommandResponse
    {
        public RemoteObject Result { get; set; }
        /// <summary>Set when the script threw.</summary>
        public JObject ExceptionDetails { get; set; }
    }

    public class RemoteObject
    {
        public string Type { get; set; }
        /// <summary>The value itself, when the command asked for ReturnByValue.</summary>
        public JToken Value { get; set; }
    }
}
