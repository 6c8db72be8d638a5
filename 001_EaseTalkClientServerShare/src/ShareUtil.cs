/*
 * Converts between a packed int version and "vM.S.I" text, where the int is M*10000 + S*100 + I,
 * so 10203 becomes "v1.2.3" and back.
 */
using System;

using ErenLib;
using ErenLib.Extensions;

namespace EaseTalkClientServerShare
{
    public class ShareUtil
    {
        public static string ConvertVersionToString(int v)
        {
            int mv = v / (100 * 100);
            int sv = v % (100 * 100) / 100;
            int iv = v % 100;

            return string.Format("v{0}.{1}.{2}", mv, sv, iv);
        }

        public static int ConvertStringToVersion(string vstr)
        {
            // Trimming and lowercasing first lets " V1.2.3 " parse too; minor or patch parts above
            // 99 would not round-trip.
            vstr = vstr.Trim().ToLower();
            Util.Assert(vstr[0] == 'v');

            var a =  vstr.Split('.');
            Util.Assert(a.Length == 3);

            int mv = Convert.ToInt32(a[0].Substring(1));
            int sv = Convert.ToInt32(a[1]);
            int iv = Convert.ToInt32(a[2]);

            return mv * (100 * 100) + sv * 100 + iv;
        }

    }
}
