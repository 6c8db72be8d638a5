// Stand-in for the maker's ErenLib (not to be had): new ids as short strings (entity ids, ids of
// the server link).
using System;

namespace ErenLib.Extensions
{
    public static partial class StringEx
    {
        /// <summary>A new GUID as 22 characters of URL-safe base64.</summary>
        public static string xGenGuidB64Str()
        {
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
