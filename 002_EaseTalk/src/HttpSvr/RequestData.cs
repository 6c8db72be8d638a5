/*
 * Wraps one HttpListener request. The constructor takes the file name from the last URL segment,
 * reads the request values through HttpNameValueCollection, lower-cases the first letter of
 * RequestAction, and parses the Base64 UploadData query parameter as JSON. That JSON is then
 * offered in several shapes, each built on first use and cached: a JObject, a typed entity, a flat
 * name/value collection, and a dictionary keyed by the entity's property names. The entity type
 * and its handler type are both found by reflection from the request file name, so the URL decides
 * which classes receive the upload.
 */
using ErenLib.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace EaseTalk.HttpSvr
{
    class RequestData
    {
        public HttpListenerContext Ctx;
        public HttpNameValueCollection HttpAllData;
        public NameValueCollection HttpQuery;
        /// <summary>
        /// Cache for the decoded upload JSON: null means not yet decoded, and an empty string means
        /// the request had no UploadData.
        /// </summary>
        string _uploadJsonString = null;
        public string ReqFileName;
        public string Action;//首字母小写
        public JObject UploadData;
        string UploadJsonString
        {
            get
            {
                if (_uploadJsonString == null)
                {
                    // UploadData carries UTF-8 JSON encoded as Base64; invalid Base64 makes
                    // Convert.FromBase64String throw FormatException.
                    var base64 = HttpQuery["UploadData"];
                    if (!string.IsNullOrEmpty(base64))
                    {
                        byte[] bstr = Convert.FromBase64String(base64);
                        _uploadJsonString = System.Text.Encoding.UTF8.GetString(bstr);
                    }
                    else
                    {
                        // Caching an empty string keeps later calls from reading the query again.
                        _uploadJsonString = "";
                    }
                }
                return _uploadJsonString;
            }
        }

        Dictionary<string, object> _uploadEntityNameValue = null;
        NameValueCollection _uploadDataColl = null;
        Type _uploadEntityType = null;
        Type _uploadEntityHandlerType = null;
        public RequestData(HttpListenerContext a)
        {
            Ctx = a;
            // Example: a URL ending in /svr/LoginEntity.ashx gives ReqFileName "LoginEntity",
            // which UploadEntityType and UploadEntityHandlerType later turn into type names.
            ReqFileName = Path.GetFileNameWithoutExtension(a.Request.Url.Segments.Last())?.Trim() ?? "";
            try
            {
                HttpAllData = new HttpNameValueCollection(ref a);
            }
            catch (Exception ex)
            {
                // A failure here is only logged, not rethrown.
                ErenLib.Log.Exception(ex, "Failed to read request data");
            }
            HttpQuery = HttpAllData.Query;
            Action = HttpAllData.Query["RequestAction"];
            // Only the first character is lowered, e.g. "GetUser" becomes "getUser"; null or empty
            // values are left as they are.
            if(Action != null && Action.Length > 0) Action = Char.ToLower(Action[0]) + Action.Substring(1);
            if (!string.IsNullOrEmpty(UploadJsonString))
            {
                // UploadData stays null when the request has no UploadData; JSON that is not an
                // object makes JObject.Parse throw.
                UploadData = JObject.Parse(UploadJsonString);
            }
        }
        public string GetUploadValue(string a)
        {
            return UploadData.TryGetValueEx<string>(a, null);
        }
        //if you want convert whole string to T, use this
        internal T GetUploadEntity<T>()
        {
            if (string.IsNullOrEmpty(UploadJsonString))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(UploadJsonString);
        }
        internal object GetUploadEntity(Type a)
        {
            if (string.IsNullOrEmpty(UploadJsonString))
            {
                return null;
            }
            return JsonConvert.DeserializeObject(UploadJsonString, a);
        }
        /// <summary>
        /// Deserializes into the type named by the request URL; resolving that type throws if no
        /// such class exists.
        /// </summary>
        internal object GetUploadEntity()
        {
            return GetUploadEntity(UploadEntityType);
        }
        public Dictionary<string, object> UploadEntityDict
        {
            get
            {
                if (_uploadEntityNameValue == null)
                {
                    _uploadEntityNameValue = BuildUploadEntityDict();
                }
                return _uploadEntityNameValue;
            }
        }

        public NameValueCollection UploadDataCollection
        {
            get
            {
                if (_uploadDataColl == null)
                {
                    _uploadDataColl = BuildUploadDataCollection();
                }
                return _uploadDataColl;
            }
        }

        /// <summary>
        /// Walks every token of the JSON, so properties inside nested objects are added too, under
        /// their own names with no parent prefix: for {"a":1,"b":{"c":2}} the result is a=1 and
        /// c=2, while b itself is skipped. Array items have no property name and are never added.
        /// Repeated names accumulate, because NameValueCollection.Add appends rather than replaces.
        /// </summary>
        NameValueCollection BuildUploadDataCollection()
        {
            NameValueCollection nv = new NameValueCollection();
            if (string.IsNullOrEmpty(UploadJsonString)) return nv;
            var reader = new JsonTextReader(new StringReader(UploadJsonString));
            while (reader.Read())
            {
                var tokenType = reader.TokenType.ToString();
                if (tokenType.Equals("PropertyName"))
                {
                    string propertyName = reader.Value.ToString();
                    reader.Read();
                    if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray) continue;
                    // A JSON null gives a null value in the collection.
                    string propertyValueString = reader.Value?.ToString();
                    nv.Add(propertyName, propertyValueString);
                }
            }
            return nv;
        }

        /// <summary>
        /// The strings "null" and "undefined", in any letter case, become null.
        /// </summary>
        string StringOrNull(string a)
        {
            if (a.StartsWith("'"))
                a = a.xSlice(1, 1);
            string txt = a.ToLower();
            if (txt == "null" || txt == "undefined") a = null;
            return a;
        }

        /// <summary>
        /// Maps each JSON property that matches a public instance property of UploadEntityType to a
        /// value converted to that property's type. Each entry is keyed by the property's declared
        /// name, so {"uploadkey":"k"} is stored under "UploadKey".
        /// </summary>
        Dictionary<string, object> BuildUploadEntityDict()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            if (string.IsNullOrEmpty(UploadJsonString)) return dict;
            Type type = UploadEntityType;
            var reader = new JsonTextReader(new StringReader(UploadJsonString));
            while (reader.Read())
            {
                var tokenType = reader.TokenType.ToString();
                if (tokenType.Equals("PropertyName"))
                {
                    string propertyName = reader.Value.ToString();
                    reader.Read();
                    var propertyValue = reader.Value;
                    // When a name has no match and its value is an object or array, the reader
                    // steps into it, so the nested property names are also matched against the
                    // same entity type.
                    PropertyInfo pi = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);//propertyName不区分大小写

                    if (pi != null)
                    {
                        string pname = pi.Name;
                        Type targetType = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
                        if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
                        {
                            // JToken.ReadFrom consumes the whole object or array, so the loop does
                            // not visit its inner properties again.
                            propertyValue = JToken.ReadFrom(reader).ToObject(pi.PropertyType);
                        }
                        else if (propertyValue == null)
                        {
                            // A JSON null is stored as null.
                        }
                        else if (targetType.IsEnum)
                        {
                            // Enums are stored as their integer value, so the JSON must carry a
                            // number or a numeric string; "2" gives 2, while a name such as "Red"
                            // throws FormatException.
                            propertyValue = Convert.ToInt32(propertyValue.ToString());
                        }
                        else
                        {
                            if (targetType == typeof(Guid))
                                propertyValue = Guid.Parse(propertyValue.ToString());
                            else
                                propertyValue = Convert.ChangeType(propertyValue.ToString(), targetType);
                        }
                        // Dictionary.Add throws ArgumentException if two JSON names map to the
                        // same property, e.g. "name" and "Name".
                        dict.Add(pname, propertyValue);
                    }
                }

            }
            return dict;

        }

        internal string UploadKey
        {
            get
            {
                // Relies on BuildUploadEntityDict storing the declared property name, so the key
                // is found whatever casing the client sent, provided the entity type has an
                // UploadKey property.
                if (UploadEntityDict.ContainsKey("UploadKey"))
                {
                    return (string)UploadEntityDict["UploadKey"];
                }
                else
                {
                    return null;
                }
            }
        }

        public Type UploadEntityType
        {
            get
            {
                if (_uploadEntityType == null)
                {
                    string typeStr = "";
                    // Names ending in "Entity" live directly in the shared Entity namespace; any
                    // other name goes in a sub-namespace taken from ReqFileName.xSlice(0,
                    // "API".Length).
                    if (ReqFileName.EndsWith("Entity"))
                    {
                        typeStr = "EaseTalkClientServerShare.Entity." + ReqFileName;
                    }
                    else
                    {
                        typeStr = "EaseTalkClientServerShare.Entity." + ReqFileName.xSlice(0, "API".Length) + "." + ReqFileName;

                    }
                    // Passing true makes Type.GetType throw TypeLoadException rather than return
                    // null when the name does not resolve; the type is cached only after a
                    // successful lookup.
                    _uploadEntityType = Type.GetType(typeStr, true);
                }
                return _uploadEntityType;
            }
        }
        public Type UploadEntityHandlerType
        {
            get
            {
                if (_uploadEntityHandlerType == null)
                {
                    string typeName = ReqFileName.xSlice(0, "API".Length);
                    // The handler class name joins the same xSlice prefix used for sub-namespaced
                    // entities with "Handler", inside this namespace.
                    string fullTypeName = "EaseTalk.HttpSvr." + typeName + "Handler";
                    _uploadEntityHandlerType = Type.GetType(fullTypeName, true);
                }
                return _uploadEntityHandlerType;
            }
        }
    }
}
