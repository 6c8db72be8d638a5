// Stand-in for the maker's ErenLib (not to be had): a new guid written as a short base-32 string
// (a name usable as a file name).
using System;
using System.Text;

namespace ErenLib.Extensions
{
    public static partial class StringEx
    {
        const string Base32Chars = "abcdefghijklmnopqrstuvwxyz234567";

        /// <summary>A new guid's 16 bytes in base 32 (26 characters of a-z and 2-7).</summary>
        public static string xGenGuidB32Str()
        {
            var bytes = Guid.NewGuid().ToByteArray();
            var sb = new StringBuilder(26);
            int buffer = 0, bits = 0;
            foreach (var b in bytes)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    sb.Append(Base32Chars[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }
            if (bits > 0) sb.Append(Base32Chars[(buffer << (5 - bits)) & 31]);
            return sb.ToString();
        }
    }
}
