/*
 * Returns a JToken's string form, or null when the token itself is null; it is declared without
 * this, so it is called as a plain static method.
 */
using System.Runtime.CompilerServices;

namespace Newtonsoft.Json.Linq {
    public static class JTokenExtensions {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToStringOrNull(JToken token) {
            if (token == null) return null;return token.ToString();
        }
    }
}
