using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.FenraTro.ChatDeskNs.InputSuggestion;
using EaseTalkClientServerShare.Entity;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The seller's chat desk: the shortcut commands typed in the reply editor.
    /// </summary>
    public class DeskTests
    {
        /// <summary>
        /// ",code" puts a shortcut in, ".code" sends it; the notation nearest the end wins, the text
        /// is half-width lower case, one tail digit picks a listed answer, and a trailing space is
        /// kept (it stops the tail digit). A single quote counts only with its option on.
        /// </summary>
        [Fact]
        public void EditorCommand_ParsesTheNotationNearestTheEnd()
        {
            string Show(EditorCommand c) => c == null ? "null" : (c.IsSend ? "send " : "put ") + "[" + c.Code + "]" + c.TailNumber;

            Assert.Equal("put [sd]1", Show(EditorCommand.Parse("你好,sd1")));
            Assert.Equal("send [zb]2", Show(EditorCommand.Parse("a,b．ＺＢ2")));
            Assert.Equal("put [sd1 ]", Show(EditorCommand.Parse(",  sd1 ")));
            Assert.Equal("null", Show(EditorCommand.Parse("好的,")));
            Assert.Equal("null", Show(EditorCommand.Parse("'ab")));
            Params.InputSuggestion.UseSingleQuote = true;
            try
            {
                Assert.Equal("put [ab]", Show(EditorCommand.Parse(".x’ab")));
            }
            finally
            {
                Params.InputSuggestion.UseSingleQuote = false;
            }
        }

        /// <summary>
        /// Candidates rank by where the code holds the keyword (earlier and tighter first), then
        /// those holding it only in title or text; only an equal code is the full match.
        /// </summary>
        [Fact]
        public void EditorCommand_RanksCodeMatchesBeforeTitleAndTextMatches()
        {
            ShortcutEntity Se(string code, string title = null, string text = null) => new ShortcutEntity { Code = code, Title = title, Text = text };
            var list = new List<ShortcutEntity> { Se("zz", "xxxab"), Se("xabc"), Se("yy", null, "xab"), Se("abcd"), Se("AB") };
            var match = typeof(EditorCommand).GetMethod("MatchShortcut", BindingFlags.NonPublic | BindingFlags.Static);

            var (full, ranked) = ((ShortcutEntity, List<ShortcutEntity>))match.Invoke(null, new object[] { "ab", list });

            Assert.Equal("AB", full.Code);
            Assert.Equal("AB,abcd,xabc,yy,zz", string.Join(",", ranked.Select(x => x.Code)));
            (full, ranked) = ((ShortcutEntity, List<ShortcutEntity>))match.Invoke(null, new object[] { "b", list.Take(1).ToList() });
            Assert.Null(full);
        }

        /// <summary>
        /// A command's code is looked up in the seller's own shortcuts and then the shop's, by code,
        /// title or text in their uniform (lower-case, half-width) form.
        /// </summary>
        [Fact]
        public void EditorCommand_LooksUpOwnShortcutsBeforeTheShops()
        {
            var seller = "desk" + Guid.NewGuid().ToString("N").Substring(0, 12);
            void Add(string dbAccount, string code, string title)
            {
                var se = EntityHelper.Create<ShortcutEntity>(dbAccount);
                se.Code = code;
                se.Title = title;
                se.Text = "t";
                DbHelper.SaveOneRecord(se);
            }
            Add(AccountHelper.GetPublicDbAccount(seller), "zb", "");
            Add(AccountHelper.GetPrivateDbAccount(seller), "x", "ＺＢ包邮");
            Add(AccountHelper.GetPrivateDbAccount(seller), "y", "退货");
            var lookup = typeof(EditorCommand).GetMethod("GetShortcutsByCode", BindingFlags.NonPublic | BindingFlags.Static);

            var found = (List<ShortcutEntity>)lookup.Invoke(null, new object[] { "zb", seller });

            Assert.Equal("x,zb", string.Join(",", found.Select(x => x.Code)));
        }
    }
}
