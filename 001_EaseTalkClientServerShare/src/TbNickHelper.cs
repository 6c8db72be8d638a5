using System;
using System.Collections.Generic;
using System.Linq;
using ErenLib;

namespace EaseTalkClientServerShare
{
    /// <summary>
    /// Taobao nicks: a sub-account is written "main:sub", a main account has no colon. A shop's
    /// public database account is its main nick followed by "#pub".
    /// </summary>
    public static partial class TbNickHelper
    {
        private const char SubSeparator = ':';
        private const string PubDbAccountSuffix = "#pub";

        public static string GetMainPart(string nick)
        {
            if (nick == null) return null;
            int i = nick.IndexOf(SubSeparator);
            return (i < 0 ? nick : nick.Substring(0, i)).Trim();
        }

        public static bool IsMainAccount(string nick)
        {
            return !string.IsNullOrEmpty(nick) && nick.IndexOf(SubSeparator) < 0;
        }

        public static HashSet<string> GetMainAccounts(IEnumerable<string> nicks)
        {
            return new HashSet<string>((nicks ?? Enumerable.Empty<string>()).Where(n => !string.IsNullOrEmpty(n)).Select(GetMainPart));
        }

        public static bool IsSameShopAccount(string nick1, string nick2)
        {
            return !string.IsNullOrEmpty(nick1) && GetMainPart(nick1) == GetMainPart(nick2);
        }

        public static void AssertMainNick(string nick)
        {
            Util.Assert(IsMainAccount(nick), "not a main nick: " + nick);
        }

        public static void AssertTbMainNickValid(string nick)
        {
            AssertMainNick(nick);
        }

        public static string ConvertNickToPubDbAccount(string nick)
        {
            return GetMainPart(nick) + PubDbAccountSuffix;
        }

        /// <summary>The shop's database account is its public one.</summary>
        public static string ConvertNickToShopDbAccount(string nick)
        {
            return ConvertNickToPubDbAccount(nick);
        }

        public static string GetWwMainNickFromPubDbAccount(string pubDbAccount)
        {
            return pubDbAccount != null && pubDbAccount.EndsWith(PubDbAccountSuffix)
                ? pubDbAccount.Substring(0, pubDbAccount.Length - PubDbAccountSuffix.Length) : pubDbAccount;
        }

        public static class Escape
        {
            public static string GetTaobaoUrlString(string nick)
            {
                return Uri.EscapeDataString(nick ?? "");
            }
        }
    }
}
