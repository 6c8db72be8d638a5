// Stand-in for the hidden decoder of the word dictionary (not to be had). It decodes and encodes
// nothing: the text is handed on as it is, so the dictionary ships as a plain word list.
namespace ErenLib
{
    public static class Cypto
    {
        public static class Crypto
        {
            public static string[] Decrypt(string s) => new[] { s };

            public static string Encrypt(string s) => s;
        }
    }
}
