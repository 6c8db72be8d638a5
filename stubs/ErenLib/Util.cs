// Stand-in for the maker's ErenLib (not to be had): serialisation, asserts and trace helpers.
using System;
using System.Diagnostics;
using Newtonsoft.Json;

namespace ErenLib
{
    public static partial class Util
    {
        private static readonly JsonSerializerSettings WithTypeName = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
        };

        public static string SerializeWithTypeName(this object obj)
        {
            return JsonConvert.SerializeObject(obj, typeof(object), WithTypeName);
        }

        public static T DeserializeWithTypeName<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, WithTypeName);
        }

        public static string SerializeNoTypeName(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T DeserializeNoTypeName<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>Deep copy through a JSON round trip that keeps the runtime types.</summary>
        public static T Clone<T>(T obj)
        {
            return obj == null ? default : (T)JsonConvert.DeserializeObject(SerializeWithTypeName(obj), typeof(object), WithTypeName);
        }

        public static void Assert(bool condition, string msg = null, string errorcode = null)
        {
            if (!condition)
            {
                throw new AssertException(msg ?? "Assert failed");
            }
        }

        public static void WriteTrace(object o)
        {
            Trace.WriteLine(o);
        }
    }

    public class AssertException : Exception
    {
        public AssertException(string msg) : base(msg) { }
    }
}
