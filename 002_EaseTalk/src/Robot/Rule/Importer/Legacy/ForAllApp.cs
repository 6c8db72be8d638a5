using System;
using System.Text;

namespace EaseTalk.Robot.Rule.Importer.Legacy
{
    /// <summary>
    /// The base64 form the old version kept its rule texts in (UTF-8 text).
    /// </summary>
    static class ForAllApp
    {
        public static string Convert2B64String(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        public static string ConvertFromB64String(string b64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(b64));
        }
    }
}
