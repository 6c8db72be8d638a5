/*
 * Base for request objects that each build one Tellevan API call: the constructor fills a sorted
 * parameter map with app id, timestamps, session, client address, machine id and the api name, and
 * subclasses add their own fields and implement Exec to send the request and return an RspData.
 * The app credentials and the fixed path come from protected methods, the server address from
 * Params. Responses go through parseResult, which logs any deserialization failure and returns
 * null instead of throwing.
 */
#define EaseTalkServer
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Web.UI.HtmlControls;
using ErenLib;
using EaseTalk.Common.Account;
using EaseTalk.Common;
using EaseTalk.Net;

namespace EaseTalk.Tellevan
{
    public abstract class TellevanBase
    {
        /// <summary>
        /// Enumerating a SortedDictionary yields parameters ordered by key; Add throws on a
        /// duplicate key, so a subclass has to use the indexer to replace a value set here.
        /// </summary>
        protected SortedDictionary<string, string> defaultParam = null;

        public TellevanBase(string Api)
        {
            defaultParam = new SortedDictionary<string, string>();
            // Checked before any parameter is added; construction fails with an exception if
            // either value is empty.
            if (string.IsNullOrEmpty(TellevanAppId()) || string.IsNullOrEmpty(TellevanAppKey()))
            {
                throw new Exception("应用网盘相关参数未配置");
            }
            DateTime time1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            DateTime now = Net.Core.ClientTimestamp.Now;
            // The cast to long happens before the multiplication, so the value is milliseconds
            // truncated to whole seconds: 12.7 s elapsed gives 12, then 12000.
            long timestamp = (long)(now - time1970).TotalSeconds * 1000;
            defaultParam.Add("app_id", TellevanAppId());
            defaultParam.Add("timestamp", timestamp.ToString());
            defaultParam.Add("date", now.ToString("yyyy-MM-dd HH:mm:ss"));
            defaultParam.Add("session_id", TellevanSessionId.Id);
            defaultParam.Add("api", Api);
            defaultParam.Add("client_ip", Params.ClientIp);
            // The report fields of the subclasses: the seller passed in as Api, this machine and
            // this client.
            defaultParam.Add("ati", TellevanSessionId.Id);
            defaultParam.Add("codeId", Api);
            defaultParam.Add("seller_id", Api);
            defaultParam.Add("buyer_id", "");
            defaultParam.Add("orderIp", Params.ClientIp);
            defaultParam.Add("IP", Params.ClientIp);
            defaultParam.Add("sysName", "EaseTalk");
            defaultParam.Add("clientName", "EaseTalk");
            defaultParam.Add("client_key", TellevanAppKey());
            defaultParam.Add("deviceId", Params.PcId);
            defaultParam.Add("pcId", Params.PcId);
            defaultParam.Add("terminal", "PC");
            // Copies the date text added above, so this line must stay after that Add or the
            // lookup throws KeyNotFoundException.
            defaultParam.Add("currTime", defaultParam["date"]);
        }


        protected string TellevanAppId()
        {
            return @"YOUR_TELLEVAN_APP_ID";
        }

        protected string TellevanAppKey()
        {
            return @"YOUR_TELLEVAN_APP_KEY";
        }

        protected string TellevanDomain()
        {
            return Params.TellevanServer;
        }

        protected string TellevanPath()
        {
            return @"/api/main";
        }

        protected string TellevanAppSecret()
        {
            return @"YOUR_TELLEVAN_APP_SECRET";
        }

        public abstract RspData Exec();

        /// <summary>A fresh random text, so that no two reports carry the same method value.</summary>
        protected string GetRandString()
        {
            // The "N" format gives 32 hexadecimal digits with no hyphens.
            return Guid.NewGuid().ToString("N");
        }

        protected string GetBuyerName()
        {
            // Empty unless a subclass replaces buyer_id after the base constructor has run.
            return defaultParam["buyer_id"];
        }

        /// <summary>
        /// 服务器接口响应数据类
        /// </summary>
        [DataContract]
        public class RspData
        {
            [DataMember]
            public string result { get; set; }

            public bool IsOk()
            {
                // Exact string comparison, so a null result or any other code counts as failure.
                return this.result == "0";
            }
        }
        /// <summary>
        /// 解析服务器端返回的数据
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        protected RspData parseResult(string response)
        {
            try
            {
                // Malformed or null input ends up in the catch and becomes null, so callers have
                // to test the result before calling IsOk.
                return JSONDeserializer<RspData>(response);
            }
            catch (Exception ex)
            {
                Log.Exception(ex
                    , nameof(TellevanBase)
                    , nameof(parseResult)
                    );
            }
            return null;
        }
        protected T parseResult<T>(string response) where T : RspData
        {
            try
            {
                // Same contract as the non-generic overload, for response types that extend
                // RspData with more fields.
                return JSONDeserializer<T>(response);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(TellevanBase), nameof(parseResult));
            }
            return null;
        }

        /// <summary>
        /// 将对象转成JSON字符串
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        protected string JSONSerializer(object o)
        {
            // The runtime type of o is used, so members declared on a subclass are written too; a
            // null o throws.
            var serialize = new DataContractJsonSerializer(o.GetType());
            MemoryStream stream = new MemoryStream();
            serialize.WriteObject(stream, o);
            string result = Encoding.UTF8.GetString(stream.ToArray());
            stream.Close();

            return result;

        }
        /// <summary>
        /// JSON字符串转对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        protected T JSONDeserializer<T>(string jsonString) where T : class
        {
            var deserailize = new DataContractJsonSerializer(typeof(T));
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            // The as cast yields null rather than an exception when the object read is not a T.
            return deserailize.ReadObject(stream) as T;
        }
    }
}
