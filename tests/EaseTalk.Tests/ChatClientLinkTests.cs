using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using EaseTalk.Common;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.FenraTro.ChatDeskNs.InputSuggestion;
using EaseTalk.QnOcr;
using ErenLib.Db.Sqlite;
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
        /// the same line read again gives none, also after the program has written into the box
        /// (the box still shows the command); the program's own line, read back late, gives none.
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
            editor.ChangeContent("请稍等.fh", true, true);
            Assert.Equal("none", Show(editor.ReadCommand("你好,a\r\n.sd1")));
            Assert.Equal("none", Show(editor.ReadCommand("")));
            Assert.Equal("none", Show(editor.ReadCommand("请稍等.fh")));
        }

        /// <summary>
        /// 查单 opens its page in the chat client's workbench (a logged host action) when its lookup
        /// mode says so, else in the browser.
        /// </summary>
        [Fact]
        public void LookupModePicksWorkbenchOrBrowser()
        {
            var desk = NewDesk();
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            var saved = Params.ChaDang.UseQnWorkbench;
            Trace.Listeners.Add(listener);
            try
            {
                Params.ChaDang.UseQnWorkbench = true;
                desk.GoToChaGPCont("about:blank#qn");
                Params.ChaDang.UseQnWorkbench = false;
                try
                {
                    desk.GoToChaGPCont("about:blank#browser");
                }
                catch (Win32Exception)
                {
                    // No browser on this machine.
                }
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                Params.ChaDang.UseQnWorkbench = saved;
            }
            var text = log.ToString();

            Assert.Contains("GoToChaGPCont in the workbench for " + desk.Seller + ": about:blank#qn", text);
            Assert.Contains("OpenUrl for " + desk.Seller + ": about:blank#browser", text);
            Assert.DoesNotContain("OpenUrl for " + desk.Seller + ": about:blank#qn", text);
            Assert.DoesNotContain("workbench for " + desk.Seller + ": about:blank#browser", text);
        }

        /// <summary>
        /// The fetch method chosen on the AI接待 page is kept across a start, and the OCR reading
        /// follows it: its start-up alert is for the OCR method only.
        /// </summary>
        [Fact]
        public void ChosenFetchMethodIsWhatTheOcrReadingReads()
        {
            var saved = Params.Robot.ChatRecordFetchMethod;
            var dict = typeof(PersistentParams).GetField("_dict", BindingFlags.NonPublic | BindingFlags.Static);
            var state = typeof(QnChatOcrManager).GetField("_ocrInitStateNoUse", BindingFlags.NonPublic | BindingFlags.Static);
            var savedState = state.GetValue(null);
            state.SetValue(null, Enum.Parse(state.FieldType, "Initing"));
            try
            {
                Params.Robot.ChatRecordFetchMethod = Params.ChatRecordFetchMethodEnum.Copy;
                dict.SetValue(null, null);

                Assert.Equal(Params.ChatRecordFetchMethodEnum.Copy, Params.Robot.ChatRecordFetchMethod);
                Assert.Null(QnChatOcrManager.GetInitTip());
                Params.Robot.ChatRecordFetchMethod = Params.ChatRecordFetchMethodEnum.Ocr;
                Assert.NotNull(QnChatOcrManager.GetInitTip());
            }
            finally
            {
                state.SetValue(null, savedState);
                Params.Robot.ChatRecordFetchMethod = saved;
            }
        }
    }
}
