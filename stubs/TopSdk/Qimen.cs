// Stand-in for the Taobao TOP SDK's Qimen part (not to be had): the request, response and parser
// types that the first commit's DefaultQimenClient uses. A Qimen reply is XML:
// <response><flag>success|failure</flag><code/><message/></response>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Qimen.Api
{
    public interface IQimenClient
    {
        T Execute<T>(QimenRequest<T> request) where T : QimenResponse;
        T Execute<T>(QimenRequest<T> request, string session) where T : QimenResponse;
    }

    public abstract class QimenRequest<T> where T : QimenResponse
    {
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        [XmlIgnore] public string Version { get; set; } = "2.0";
        [XmlIgnore] public DateTime Timestamp { get; set; } = DateTime.Now;
        [XmlIgnore] public string CustomerId { get; set; }
        [XmlIgnore] public string Body { get; set; }

        public abstract string GetApiName();

        public virtual IDictionary<string, string> GetQueryParameters() => null;

        public void AddHeaderParameter(string key, string value) => _headers[key] = value;

        public IDictionary<string, string> GetHeaderParameters() => _headers;
    }

    [XmlRoot("response")]
    public class QimenResponse
    {
        [XmlElement("flag")] public string Flag { get; set; }
        [XmlElement("code")] public string Code { get; set; }
        [XmlElement("message")] public string Message { get; set; }
        [XmlIgnore] public string Body { get; set; }

        [XmlIgnore] public bool IsError => "failure".Equals(Flag);
    }
}

namespace QimenCloud.Api.Parser
{
    public class QimenXmlParser<T> : Top.Api.Parser.ITopParser<T> where T : Qimen.Api.QimenResponse
    {
        public T Parse(string body)
        {
            var ser = new XmlSerializer(typeof(T), new XmlRootAttribute("response"));
            using (var reader = new StringReader(body))
            {
                var rsp = (T)ser.Deserialize(reader);
                rsp.Body = body;
                return rsp;
            }
        }
    }
}
