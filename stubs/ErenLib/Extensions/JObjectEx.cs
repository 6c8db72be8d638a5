// Stand-in for the maker's ErenLib (not to be had): typed reads from a JSON object.
using Newtonsoft.Json.Linq;

namespace ErenLib.Extensions
{
    public static class JObjectEx
    {
        /// <summary>The property converted to T, or the default when the object, the property or a
        /// conversion is missing.</summary>
        public static T TryGetValueEx<T>(this JObject o, string name, T defaultValue)
        {
            JToken t;
            if (o == null || !o.TryGetValue(name, out t) || t.Type == JTokenType.Null) return defaultValue;
            try
            {
                return t.ToObject<T>();
            }
            catch (System.Exception)
            {
                return defaultValue;
            }
        }
    }
}
