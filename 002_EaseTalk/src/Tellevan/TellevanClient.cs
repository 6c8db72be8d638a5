using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using ErenLib;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Web;

namespace EaseTalk.Tellevan
{
    /// <summary>
    /// Sends form-encoded POST requests signed with an MD5 over the secret and the sorted
    /// parameters, and returns the raw response text.
    /// </summary>
    class TellevanClient
    {
        private string appkey;
        private string secret;        

        /**
         * 使用指定的appkey和secret初始化
         */
        public TellevanClient(string apiKey, string apiSecret)
        {
            appkey = apiKey;
            secret = apiSecret;
        }

        /// <summary>
        /// 获取从服务端返回的原本数据
        /// </summary>
        public string GetOriginRequestData(string url, SortedDictionary<string, string> data)
        {
            // Missing credentials, URL or parameters return the literal "err" without any network
            // call, so callers must treat that string as a failure.
            if (string.IsNullOrEmpty(appkey) || string.IsNullOrEmpty(secret) || string.IsNullOrEmpty(url) || data == null || data.Keys.Count == 0)
            {
                return "err";
            }

            // 检查data中是否有值为sign的参数
            foreach (KeyValuePair<string, string> item in data)
            {
                string val = item.Value;
                // Any value equal to "sign", in any letter case, rejects the whole request with a
                // message that names its key.
                if (val != null && val.ToLower().Equals("sign"))
                {
                    return item.Key + "参数不能为sign";
                }
            }

            //将appkey加入到请求数据集合中
            data["appkey"] = appkey;
            //请求服务器
            return request(url, data);
        }



        //--------------------------------------------------- 以下是私有方法 ---------------------------------------------------
        /// <summary>
        /// 根据请求数据
        /// </summary>
        private String request(String url, SortedDictionary<String, String> data)
        {
            // By now the caller's dictionary also holds appkey, overwriting any earlier entry, so
            // appkey is both signed and sent.
            String reqStr = getReqStr(secret, data);
            if(string.IsNullOrEmpty (reqStr))
            {
                return "err";
            }    

            //发送请求
            return postJson(url, reqStr);
        }

        /// <summary>
        /// 拼接请求体
        /// </summary>
        private String getReqStr(String secretKey, SortedDictionary<String, String> data)
        {
            // The signature covers the raw values, while the body carries them URL-encoded, so the
            // server must decode before verifying.
            String signStr = getSign(secretKey, data);

            //创建要发到的请求体
            StringBuilder reqBuilder = new StringBuilder();
            //拼接请求
            foreach (KeyValuePair<String, String> item in data)
            {
                reqBuilder.Append(item.Key);
                reqBuilder.Append("=");
                // Null or empty values are still sent as "key=" and add only their key to the
                // signature.
                if (!string.IsNullOrEmpty(item.Value))
                {
                    reqBuilder.Append(System.Web.HttpUtility.UrlEncode(item.Value, Encoding.GetEncoding("utf-8")));
                }

                reqBuilder.Append("&");
            }

            //最后把签名加入到请求体
            reqBuilder.Append("sign=");
            // sign goes last and outside the loop, so it never feeds its own hash; e.g.
            // "a=1&b=x%2By&sign=…".
            reqBuilder.Append(signStr);

            return reqBuilder.ToString();
        }

        /// <summary>
        /// 根据指定的secretKey和request数据集合获取签名
        /// </summary>
        private String getSign(String secretKey, SortedDictionary<String, String> parameterMap)
        {
            //获取用于sign计算的字符串
            StringBuilder concatStr = new StringBuilder(secretKey);
            // SortedDictionary enumerates by key, so insertion order does not matter; secret "s"
            // with {a:"1", b:"2"} hashes "sa1b2s".
            foreach (KeyValuePair<String, String> item in parameterMap)
            {
                concatStr.Append(item.Key).Append(item.Value);
            }
            concatStr.Append(secretKey);

            StringBuilder sb = new StringBuilder();
            //sign计算
            MD5 md5hasher = MD5.Create();
            byte[] hashed = md5hasher.ComputeHash(Encoding.UTF8.GetBytes(concatStr.ToString()));
            foreach (Byte item in hashed)
            {
                sb.Append(item.ToString("X2"));
            }

            // Result is always 32 lowercase hex characters.
            return sb.ToString().ToLower();
        }

        /// <summary>
        /// 发送请求
        /// </summary>
        private String postJson(string url, String req)
        {
            string msg = "";
            //构建请求
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            //指定请求用的Http方法
            request.Method = "POST";
            //指定请求数据为表单格式
            request.ContentType = "application/x-www-form-urlencoded";
            request.UserAgent = @"Chrome/18.0.1025.163";

            //创建写入请求的接口
            byte[] bytes = Encoding.UTF8.GetBytes(req);
            // Must be set before GetRequestStream, and counts UTF-8 bytes rather than characters.
            request.ContentLength = bytes.Length;
            using (Stream reqStream = request.GetRequestStream())
            {
                //写入请求体
                reqStream.Write(bytes, 0, bytes.Length);
                reqStream.Close();
            }

            //请求并得到响应
            HttpWebResponse res = (HttpWebResponse)request.GetResponse();
            //读取响应中的实际数据
            Stream sReader = res.GetResponseStream();
            // A non-success status makes GetResponse throw WebException before this point; it is
            // not caught here.
            using (StreamReader reader = new StreamReader(sReader, Encoding.UTF8))
            {
                msg = reader.ReadToEnd();
            }

            return msg;
        }
    }
}
