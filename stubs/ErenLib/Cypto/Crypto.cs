// Stand-in for the maker's ErenLib (not to be had): the library's own reversible encryption of
// small texts kept in files and constants (AES-256-CBC under the library's fixed key, as Base64).
using System;
using System.Security.Cryptography;
using System.Text;

namespace ErenLib.Cypto
{
    public static class Crypto
    {
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("ErenLib.Cypto.Crypto"));
        private static readonly byte[] IV = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("ErenLib.Cypto.Crypto"));

        public static string Encrypt(string text)
        {
            using (var aes = Aes.Create())
            using (var enc = aes.CreateEncryptor(Key, IV))
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>The plain text, as the first element.</summary>
        public static string[] Decrypt(string text)
        {
            using (var aes = Aes.Create())
            using (var dec = aes.CreateDecryptor(Key, IV))
            {
                byte[] cipher = Convert.FromBase64String(text);
                return new[] { Encoding.UTF8.GetString(dec.TransformFinalBlock(cipher, 0, cipher.Length)) };
            }
        }
    }
}
