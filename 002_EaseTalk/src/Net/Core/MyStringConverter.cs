using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EaseTalk.Net.Core
{
    /// <summary>
    /// Keys of the link to the product server. At start the client makes a fresh AES key and IV,
    /// sends them RSA-encrypted with the server's public key (DownCommandApi.ReportClientStart),
    /// and keeps them with the communication id once the server has confirmed.
    /// </summary>
    public static class MyStringConverter
    {
        /// <summary>
        /// The server's public key. Its private half belongs to the server (here stubs/Servers).
        /// </summary>
        private const string ServerPublicKeyXml = "<RSAKeyValue><Modulus>5LtFnPHSuERML+M/Y1CSEgblet9AEo3Tebri5ykFq3u8Ih9Wp8ZIKrrYdo7lheeOw7iWT7dR8gUv+Zd+gOES0DyjFHeqVJK/GjvGzDIBiNXci6GtCpvq6gPQ/2I4CdV9ejxrgjM/n3edbMoiJAUHuVEJeYWE8TrwSSjOgXiKWZE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Plain bytes per RSA block: below the PKCS#1 v1.5 limit of a 1024-bit key (117).
        /// </summary>
        private const int RsaBlockBytes = 100;

        public static byte[] CsIv;
        public static byte[] CsKey;
        public static string CommuId;

        /// <summary>
        /// A new AES key; its IV comes out in iv.
        /// </summary>
        public static byte[] GenCsIv(out byte[] iv)
        {
            using (var aes = Aes.Create())
            {
                aes.GenerateKey();
                aes.GenerateIV();
                iv = aes.IV;
                return aes.Key;
            }
        }

        /// <summary>
        /// UTF-8 text encrypted with the server's public key, block by block, as base64.
        /// </summary>
        public static string RsaEncrypt(string text)
        {
            var plain = Encoding.UTF8.GetBytes(text);
            using (var rsa = new RSACryptoServiceProvider())
            using (var ms = new MemoryStream())
            {
                rsa.FromXmlString(ServerPublicKeyXml);
                for (int i = 0; i < plain.Length; i += RsaBlockBytes)
                {
                    var block = new byte[Math.Min(RsaBlockBytes, plain.Length - i)];
                    Array.Copy(plain, i, block, 0, block.Length);
                    var enc = rsa.Encrypt(block, false);
                    ms.Write(enc, 0, enc.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
