/*
 * Wraps a string in a normalized form so that comparisons and dictionary lookups treat variants of
 * the same text as one key. Callers get instances through Convert, which reuses one instance per
 * raw input, and equality and hashing use only the normalized Text.
 */
using ErenLib;
using ErenLib.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EaseTalkClientServerShare
{
    public class UniformedString : IEquatable<UniformedString>
    {
        [JsonConstructor]
        private UniformedString(string text)
        {
            // Normalization runs once here, so Text is already final for every later Equals and
            // GetHashCode call.
            Text = text.xToBanJiaoAndToLowerAndSymplifiedAndTrim();
        }

        static class Cache
        {
            static ErenLib.Collection.Cache<string, UniformedString> _cache = new ErenLib.Collection.Cache<string, UniformedString>(100000);
            public static UniformedString Get(string txt)
            {
                UniformedString ut = null;
                // The cache is keyed by the raw input, not by Text, so two inputs that normalize
                // alike get separate entries whose instances still compare equal.
                if (!_cache.TryGetValue(txt, out ut))
                {
                    ut = new UniformedString(txt);
                    _cache[txt] = ut;
                }
                return ut;
            }
        }
        public static UniformedString Convert(string s)
        {
            return Cache.Get(s);
        }
        public static List<UniformedString> Convert(IEnumerable<string> strs)
        {
            // Keeps input order and duplicates, and each element goes through the same cache.
            return strs.Select(s => Convert(s)).ToList();
        }
        public static void Test()
        {
            Dictionary<UniformedString, string> dict = new Dictionary<UniformedString, string>();
            string str = "12";
            // us1 and us2 are separate objects built from the same input, so as dictionary keys
            // they are equal and the second assignment overwrites the first.
            var us1 = new UniformedString(str.Substring(0, 1));
            var us2 = new UniformedString(str.Substring(0, 1));
            var us3 = new UniformedString(str.Substring(1, 1));
            dict[us1] = "us1";
            dict[us2] = "us2";
            dict[us3] = "us3";
            Util.WriteTrace(dict.Count);
        }

        public readonly string Text; //论finalString的重要性

        public override string ToString()
        {
            return Text;
        }
        public override int GetHashCode()
        {
            return Text.GetHashCode();
        }
        public bool Equals(UniformedString other)
        {
            // A null other gives false, and two instances whose Text is null are equal.
            bool b = false;
            if (other != null)
            {
                if (Text == null)
                {
                    b = other.Text == null;
                }
                else
                {
                    b = Text.Equals(other.Text);
                }
            }
            return b;
        }
    }
}
