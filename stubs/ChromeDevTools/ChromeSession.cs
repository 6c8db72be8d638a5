// Stand-in for the MasterDevs.ChromeDevTools client (not to be had): one DevTools session, a
// websocket (WebSocket4Net) to a page's webSocketDebuggerUrl. A command goes out as
// {"id":n,"method":m,"params":{...}} and the reply with that id completes its task; a message
// without an id is an event, handed to the handlers subscribed to its method.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using WebSocket4Net;

namespace MasterDevs.ChromeDevTools
{
    public class ChromeSession : IDisposable
    {
        static readonly JsonSerializer _serializer = new JsonSerializer
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        class Pending
        {
            public string Method;
            public Type ResultType;
            public TaskCompletionSource<ICommandResponse> Reply;
        }

        readonly WebSocket _webSocket;
        long _lastId;
        readonly ConcurrentDictionary<long, Pending> _pending = new ConcurrentDictionary<long, Pending>();
        readonly ConcurrentDictionary<string, List<Action<JToken>>> _handlers = new ConcurrentDictionary<string, List<Action<JToken>>>();

        /// <summary>Title of the page this session debugs.</summary>
        public string Title { get; set; }

        /// <summary>Raised once when the websocket is closed, by either side.</summary>
        public event EventHandler Closed;

        /// <summary>Opens the websocket; throws when it is not open within openTimeoutMs.</summary>
        public ChromeSession(string webSocketDebuggerUrl, int openTimeoutMs = 5000)
        {
            var opened = new ManualResetEventSlim();
            _webSocket = new WebSocket(webSocketDebuggerUrl);
            _webSocket.Opened += (o, e) => opened.Set();
            _webSocket.Error += (o, e) => opened.Set();
            _webSocket.Closed += WebSocket_Closed;
            _webSocket.MessageReceived += WebSocket_MessageReceived;
            _webSocket.Open();
            if (!opened.Wait(openTimeoutMs) || _webSocket.State != WebSocketState.Open)
            {
                _webSocket.Close();
                throw new Exception("DevTools websocket not open: " + webSocketDebuggerUrl);
            }
        }

        /// <summary>
        /// Sends the command named by T's CommandAttribute; a null parameter sends empty params.
        /// The task ends with a CommandResponse of "T+Response" (JToken when there is no such
        /// class) or an ErrorResponse.
        /// </summary>
        public Task<ICommandResponse> SendAsync<T>(T parameter)
        {
            var method = typeof(T).GetCustomAttribute<CommandAttribute>().MethodName;
            var id = Interlocked.Increment(ref _lastId);
            var pending = new Pending
            {
                Method = method,
                ResultType = typeof(T).Assembly.GetType(typeof(T).FullName + "Response") ?? typeof(JToken),
                Reply = new TaskCompletionSource<ICommandResponse>(TaskCreationOptions.RunContinuationsAsynchronously)
            };
            _pending[id] = pending;
            var message = new JObject
            {
                ["id"] = id,
                ["method"] = method,
                ["params"] = parameter == null ? new JObject() : JObject.FromObject(parameter, _serializer)
            };
            _webSocket.Send(message.ToString(Formatting.None));
            return pending.Reply.Task;
        }

        /// <summary>Calls handler with every event named by T's EventAttribute.</summary>
        public void ChromeEvent<T>(Action<T> handler)
        {
            var method = typeof(T).GetCustomAttribute<EventAttribute>().MethodName;
            var list = _handlers.GetOrAdd(method, _ => new List<Action<JToken>>());
            lock (list) list.Add(p => handler(p.ToObject<T>(_serializer)));
        }

        void WebSocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            var message = JObject.Parse(e.Message);
            var id = message["id"];
            if (id != null)
            {
                if (_pending.TryRemove(id.Value<long>(), out var pending))
                {
                    pending.Reply.TrySetResult(CreateResponse(id.Value<long>(), pending, message));
                }
            }
            else if (_handlers.TryGetValue((string)message["method"] ?? "", out var list))
            {
                Action<JToken>[] handlers;
                lock (list) handlers = list.ToArray();
                var parameters = message["params"] ?? new JObject();
                foreach (var h in handlers) h(parameters);
            }
        }

        static ICommandResponse CreateResponse(long id, Pending pending, JObject message)
        {
            var error = message["error"];
            if (error != null)
            {
                return new ErrorResponse { Id = id, Method = pending.Method, Error = error.ToObject<Error>(_serializer) };
            }
            var responseType = typeof(CommandResponse<>).MakeGenericType(pending.ResultType);
            var response = (ICommandResponse)Activator.CreateInstance(responseType);
            responseType.GetProperty("Id").SetValue(response, id);
            responseType.GetProperty("Method").SetValue(response, pending.Method);
            var result = message["result"] ?? new JObject();
            responseType.GetProperty("Result").SetValue(response, pending.ResultType == typeof(JToken) ? result : result.ToObject(pending.ResultType, _serializer));
            return response;
        }

        void WebSocket_Closed(object sender, EventArgs e)
        {
            foreach (var id in _pending.Keys.ToList())
            {
                if (_pending.TryRemove(id, out var pending))
                    pending.Reply.TrySetResult(new ErrorResponse { Id = id, Method = pending.Method, Error = new Error { Message = "DevTools websocket closed" } });
            }
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (_webSocket.State == WebSocketState.Open || _webSocket.State == WebSocketState.Connecting)
                _webSocket.Close();
        }
    }
}
