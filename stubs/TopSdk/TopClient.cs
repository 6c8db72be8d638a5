// Stand-in for the Taobao TOP SDK (not to be had): the client core. DefaultTopClient sends each
// request as a signed form POST to its gateway URL and parses the JSON reply into the response.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Top.Api.Parser;
using Top.Api.Util;

namespace Top.Api
{
    public interface ITopClient
    {
        T Execute<T>(BaseTopRequest<T> request, string session) where T : TopResponse;
    }

    public abstract class TopResponse
    {
        [JsonIgnore] public string ErrCode { get; set; }
        [JsonIgnore] public string ErrMsg { get; set; }
        [JsonIgnore] public string SubErrCode { get; set; }
        [JsonIgnore] public string SubErrMsg { get; set; }
        [JsonIgnore] public string Body { get; set; }

        [JsonIgnore]
        public bool IsError => !string.IsNullOrEmpty(ErrCode) || !string.IsNullOrEmpty(SubErrCode);
    }

    /// <summary>
    /// A request: its API name and its parameters, taken from its public properties that are set,
    /// under their snake_case names (NumIids → num_iids).
    /// </summary>
    public abstract class BaseTopRequest<T> where T : TopResponse
    {
        public abstract string GetApiName();

        public virtual IDictionary<string, string> GetParameters()
        {
            var p = new TopDictionary();
            foreach (var prop in GetType().GetProperties())
            {
                p.Add(TopUtils.ToSnakeCase(prop.Name), prop.GetValue(this, null));
            }
            return p;
        }
    }

    /// <summary>Parameters of one call; null or empty values are left out.</summary>
    public class TopDictionary : Dictionary<string, string>
    {
        public new void Add(string key, string value)
        {
            if (!string.IsNullOrEmpty(value)) base[key] = value;
        }

        public void Add(string key, object value)
        {
            string s;
            if (value == null) return;
            if (value is DateTime t) s = t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            else if (value is bool b) s = b ? "true" : "false";
            else s = Convert.ToString(value, CultureInfo.InvariantCulture);
            Add(key, s);
        }

        public void AddAll(IDictionary<string, string> dict)
        {
            foreach (var kv in dict) Add(kv.Key, kv.Value);
        }
    }

    public class DefaultTopClient : ITopClient
    {
        internal readonly string ServerUrl;
        internal readonly string AppKey;
        internal readonly string AppSecret;
        private readonly WebUtils _webUtils = new WebUtils();

        public DefaultTopClient(string serverUrl, string appKey, string appSecret)
        {
            ServerUrl = serverUrl;
            AppKey = appKey;
            AppSecret = appSecret;
        }

        public T Execute<T>(BaseTopRequest<T> request, string session) where T : TopResponse
        {
            long ticks = DateTime.Now.Ticks;
            var p = new TopDictionary();
            p.AddAll(request.GetParameters());
            p.Add("method", request.GetApiName());
            p.Add("v", "2.0");
            p.Add("app_key", AppKey);
            p.Add("timestamp", (object)DateTime.Now);
            p.Add("format", "json");
            p.Add("sign_method", "md5");
            p.Add("session", session);
            p.Add("sign", TopUtils.SignTopRequest(p, null, AppSecret, "md5"));
            try
            {
                string body = TopUtils.BuildQuery(p);
                string reply = _webUtils.DoPost(ServerUrl, Encoding.UTF8.GetBytes(body), "application/x-www-form-urlencoded;charset=utf-8", null);
                T rsp = new TopJsonParser<T>().Parse(reply);
                if (rsp.IsError)
                    Log.Instance.TraceApiError(AppKey, request.GetApiName(), ServerUrl, p, new TimeSpan(DateTime.Now.Ticks - ticks).TotalMilliseconds, reply);
                return rsp;
            }
            catch (Exception e)
            {
                Log.Instance.TraceApiError(AppKey, request.GetApiName(), ServerUrl, p, new TimeSpan(DateTime.Now.Ticks - ticks).TotalMilliseconds, e.GetType() + ": " + e.Message);
                throw;
            }
        }
    }

    public interface ITopLogger
    {
        void TraceApiError(string appKey, string apiName, string url, Dictionary<string, string> parameters, double latency, string errorMessage);
    }

    /// <summary>The SDK's error log, written to the console's error stream until the app closes.</summary>
    public class Log : ITopLogger
    {
        public static ITopLogger Instance { get; set; } = new Log();

        public static bool IsAppClosed { get; set; }

        public void TraceApiError(string appKey, string apiName, string url, Dictionary<string, string> parameters, double latency, string errorMessage)
        {
            if (IsAppClosed) return;
            Console.Error.WriteLine("TOP " + apiName + " (" + appKey + ", " + url + ", " + (long)latency + " ms): " + errorMessage);
        }
    }
}

namespace Top.Api.Parser
{
    public interface ITopParser<T>
    {
        T Parse(string body);
    }

    /// <summary>
    /// Reads {"xxx_response":{...}} into T (snake_case names), or {"error_response":{code, msg,
    /// sub_code, sub_msg}} into the error members. Body keeps the reply text.
    /// </summary>
    public class TopJsonParser<T> : ITopParser<T> where T : TopResponse
    {
        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore,
        });

        public T Parse(string body)
        {
            var root = JObject.Parse(body);
            T rsp;
            if (root["error_response"] is JObject err)
            {
                rsp = Activator.CreateInstance<T>();
                rsp.ErrCode = (string)err["code"];
                rsp.ErrMsg = (string)err["msg"];
                rsp.SubErrCode = (string)err["sub_code"];
                rsp.SubErrMsg = (string)err["sub_msg"];
            }
            else
            {
                var first = root.First as JProperty;
                rsp = first?.Value is JObject o ? o.ToObject<T>(Serializer) : Activator.CreateInstance<T>();
            }
            rsp.Body = body;
            return rsp;
        }
    }
}
