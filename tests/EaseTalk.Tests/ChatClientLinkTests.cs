using System;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.FenraTro.ChatDeskNs.InputSuggestion;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The link to the chat client: the commands typed into the reply box, the order lookup's mode,
    /// and the way chat records are read as the option window sets it. The chat client's windows
    /// need Windows; these run up to where the program hands over to them.
    /// </summary>
    public class ChatClientLinkTests
    {
        private static ChatDesk NewDesk() => ChatDesk.Get("link-" + Guid.NewGuid().ToString("N").Substring(0, 12));

        /// <summary>
        /// The reply box is read on the desk's timer: a changed last line gives its command to run,
        /// the same line read again gives none.
        /// </summary>
        [Fact]
        public void ChangedReplyBoxLineGivesItsCommand()
        {
            var editor = NewDesk().Editor;
            string Show(EditorCommand c) => c == null ? "none" : (c.IsSend ? "send " : "put ") + c.Code + c.TailNumber;

            Assert.Equal("none", Show(editor.ReadCommand("你好")));
            Assert.Equal("put zb", Show(editor.ReadCommand("你好,a\r\n,zb")));
            Assert.Equal("none", Show(editor.ReadCommand("你好,a\r\n,zb")));
            Assert.Equal("send sd1", Show(editor.ReadCommand("你好,a\r\n.sd1")));
        }
    }
}
