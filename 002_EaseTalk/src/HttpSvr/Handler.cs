/*
 * Answers HTTP listener requests with a JSON envelope built from a callback's result or error.
 * Process runs the supplied function and stores its return value in ResponseObj.Data. On any
 * exception it instead logs the error and puts the message in ErrDesc. In both cases it then
 * writes the serialized object through ProcessCommmonResult. OptionsCORSHandle replies with the
 * fixed data "yes". Every ToJson call shares one settings object, built once in the static
 * constructor.
 */
using ErenLib;
using EaseTalk.Common;
using EaseTalk.Net.Core;
using System;

namespace EaseTalk.HttpSvr
{
    class Handler
    {
        internal static void OptionsCORSHandle(Uri u, System.Net.HttpListenerContext ctx)
        {
            var rdata = new RequestData(ctx);
            var requestname = rdata.ReqFileName;

            var ro = new ResponseObj();
            ro.Data = "yes";
            rdata.Ctx.ProcessCommmonResult(ro.ToJson(), true);
        }

        /// <summary>
        /// A null func is turned into an exception inside the try, so the client still gets a
        /// response, with errDesc naming the request URL.
        /// </summary>
        public static void Process(RequestData rdata, Func<RequestData, object> func = null)
        {
            ResponseObj ro = new ResponseObj();
            try
            {
                if (func == null)
                {
                    var err = $"func is null,http request:{rdata.Ctx.Request.Url.ToString()}";
                    throw new Exception(err);
                }

                ro.Data = func(rdata);

            }
            catch (Exception e)
            {
                ro.ErrDesc = e.Message;
                Log.Exception(e, nameof(Handler), nameof(Process), 51);
            }

            rdata.Ctx.ProcessCommmonResult(ro.ToJson(), false);
        }
    }

    class ResponseObj
    {
        public string ErrDesc;
        public Object Data;

        private static readonly Newtonsoft.Json.JsonSerializerSettings JsonSettings;



        public string ToJson()
        {
            // 如果是直接返回就直接返回content数据
            if (this.Data is DirectResponseObj)
            {
                // A DirectResponseObj is serialized on its own, without the errDesc/data envelope;
                // e.g. Data = new DirectResponseObj(new[] {1, 2}) yields [1,2].
                var dir = this.Data as DirectResponseObj;
                return Newtonsoft.Json.JsonConvert.SerializeObject(dir.Obj, JsonSettings);
            }

            // 序列化为字符串
            var retdata = Newtonsoft.Json.JsonConvert.SerializeObject(this, JsonSettings);
            return retdata;
        }



        /// <summary>
        /// static c-tor
        /// </summary>
        static ResponseObj()
        {
            JsonSettings = new Newtonsoft.Json.JsonSerializerSettings();

            // Member names are camel-cased, so a normal reply looks like
            // {"errDesc":null,"data":"yes"}.
            JsonSettings.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
        }
    }

    class DirectResponseObj
    {
        public object Obj;
        public DirectResponseObj(object a)
        {
            this.Obj = a;
        }

    }
}
