/*
 * Sends a Qimen API request as a signed HTTP POST and turns the reply into a typed response
 * object. DoExecute gathers the request's query parameters and fixed system parameters into one
 * dictionary and settles the request body. It then signs the dictionary and body with the app
 * secret, places the parameters in the URL and posts the body. The setters change the shared
 * WebUtils instance or flags that DoExecute reads on every call, so they affect all later requests
 * made through this client. Errors, whether returned by the API or thrown, go to the logger unless
 * tracing is disabled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Qimen.Api {
    public class DefaultQimenClient : IQimenClient {
        protected string serverUrl;
        protected string appKey;
        protected string appSecret;
        /// <summary>
        /// Response format. DoExecute parses replies only while format still equals this same table
        /// entry.
        /// </summary>
        protected string format = StringTable.Get(72);
        protected string signMethod = StringTable.Get(82);
        protected int connectTimeout = 15000;
        protected int readTimeout = 30000;
        private bool disableParser = false;
        private bool disableTrace = false;
        private bool useGzipEncoding = true;
        protected Top.Api.Util.WebUtils webUtils;
        protected Top.Api.ITopLogger topLogger;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DefaultQimenClient(string serverUrl, string appKey, string appSecret) {
            this.serverUrl = serverUrl; this.appKey = appKey; this.appSecret = appSecret; webUtils = new Top.Api.Util.WebUtils(); topLogger = Top.Api.Log.Instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Execute<T>(QimenRequest<T> request) where T : QimenResponse {
            // Executes with no session; null is passed on as the session value.
            return Execute<T>(request, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Execute<T>(QimenRequest<T> request, string session) where T : QimenResponse {
            return DoExecute<T>(request, session);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private T DoExecute<T>(QimenRequest<T> request, string session) where T : QimenResponse {
            // Start time in 100-nanosecond ticks, used to report latency in milliseconds when an
            // error occurs.
            long ticks = DateTime.Now.Ticks;
            Top.Api.TopDictionary dictionary = new Top.Api.TopDictionary();
            if (request.GetQueryParameters() != null)
            {
                dictionary.AddAll(request.GetQueryParameters());
            }
            dictionary.Add(StringTable.Get(92), request.GetApiName());
            dictionary.Add(StringTable.Get(108), request.Version);
            dictionary.Add(StringTable.Get(114), appKey);
            dictionary.Add(StringTable.Get(132), (object)request.Timestamp);
            dictionary.Add(StringTable.Get(154), format);
            dictionary.Add(StringTable.Get(170), signMethod);
            dictionary.Add(StringTable.Get(196), session);
            dictionary.Add(StringTable.Get(214), StringTable.Get(238));
            dictionary.Add(StringTable.Get(282), request.CustomerId);
            if (useGzipEncoding) {
                request.AddHeaderParameter(StringTable.Get(306), StringTable.Get(340));
            }
            try {
                string requestStr = request.Body;
                // An empty body is replaced with the XML form of the request, so the text that is
                // signed and the text that is posted are the same string.
                if (string.IsNullOrEmpty(requestStr)) {
                    Top.Api.Util.XmlWriter xmlWriter = new Top.Api.Util.XmlWriter(StringTable.Get(352), typeof(QimenRequest<T>));
                    requestStr = xmlWriter.Write(request);
                }
                // The signature is added last because it is computed over every parameter already
                // in the dictionary plus the body. A parameter added after this step would not be
                // covered by it.
                dictionary.Add(StringTable.Get(370), Top.Api.Util.TopUtils.SignTopRequest(dictionary, requestStr, appSecret, signMethod));
                string url = Top.Api.Util.WebUtils.BuildRequestUrl(serverUrl, dictionary);
                // The body is sent as the UTF-8 bytes of the exact string that was signed,
                // together with the request's header parameters.
                string result = webUtils.DoPost(url, System.Text.Encoding.UTF8.GetBytes(requestStr), StringTable.Get(382), request.GetHeaderParameters());
                T rsp = null;
                if (disableParser) {
                    // With parsing disabled, a blank T is created, which needs a public
                    // parameterless constructor, and only its Body is filled with the raw reply.
                    rsp = Activator.CreateInstance<T>();
                    rsp.Body = result;
                }
                else {
                    // Only the default format is parsed. With any other format, rsp stays null and
                    // null is returned.
                    if (StringTable.Get(72).Equals(format))
                    {
                        Top.Api.Parser.ITopParser<T> resParser = new QimenCloud.Api.Parser.QimenXmlParser<T>();
                        rsp = resParser.Parse(result);
                    }
                }
                if (rsp != null && rsp.IsError) {
                    // Converts the tick difference to a TimeSpan; for example, 2,500,000 ticks
                    // gives a TotalMilliseconds of 250.
                    TimeSpan ts2 = new TimeSpan(DateTime.Now.Ticks - ticks);
                    TraceApiError(appKey, request.GetApiName(), serverUrl, dictionary, ts2.TotalMilliseconds, result);
                }
                return rsp;
            } catch (Exception e) {
                TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - ticks);
                // The failure text joins the exception's type name and its message.
                TraceApiError(appKey, request.GetApiName(), serverUrl, dictionary, ts.TotalMilliseconds, e.GetType() + StringTable.Get(430) + e.Message);
                throw e;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTimeout(int timeout) {
            // Applies to every later request, since webUtils is shared by all calls on this
            // client.
            webUtils.Timeout = timeout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetReadTimeout(int timeout) {
            webUtils.ReadWriteTimeout = timeout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDisableParser(bool value) {
            disableParser = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDisableTrace(bool value) {
            disableTrace = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetUseGzipEncoding(bool value) {
            useGzipEncoding = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIgnoreSSLCheck(bool ignore) {
            webUtils.IgnoreSSLCheck = ignore;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TraceApiError(string appKey, string apiName, string url, Dictionary<string, string> parameters, double latency, string errorMessage) {
            // With tracing disabled, errors are not logged, but thrown exceptions still reach the
            // caller of DoExecute.
            if(!disableTrace) {
                topLogger.TraceApiError(appKey, apiName, url, parameters, latency, errorMessage);
            }
        }
    }
}
