/*
 * Builds and parses part file names for server shortcut backups, shaped "<time>_<count>条_<md5>".
 * ParseMd5FromPartFn drops any directory and extension, then returns the text after the last "条_",
 * or null when that marker is absent; "T_12条_abc.zip" gives "abc".
 */
using System;

using ErenLib.Extensions;

namespace EaseTalkClientServerShare
{    
    public static class ServerShortcutBackFn
    {        
        private const string NItemSpliter = "条_";

        public static string GetPartFn(DateTime t, int count, string md5)
        {
            return string.Format("{0}_{1}{2}{3}", 
                t.xToString2(),
                count,
                NItemSpliter,
                md5);
        }

        public static string ParseMd5FromPartFn(string pfn)
        {
            string md5 = null;
            pfn = System.IO.Path.GetFileNameWithoutExtension(pfn);
            int ifr = pfn.LastIndexOf(NItemSpliter);
            if (ifr >= 0)
            {
                md5 = pfn.Substring(ifr + NItemSpliter.Length);
            }

            return md5;
        }

       

    }
}
