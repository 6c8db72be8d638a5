using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using EaseTalk.QnOcr;
using EaseTalk.QnOcr.Image2;
using ErenLib.Extensions;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The chat screenshot reading: the local OCR server's client against a loopback listener
    /// standing in for OcrImageServer2.exe, and the layout/emoji rules on bitmaps drawn here.
    /// </summary>
    public class OcrTests
    {
        /// <summary>A loopback HTTP listener standing in for the OCR server: every request gets the same reply.</summary>
        private sealed class FakeOcrServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public readonly int Port;

            public FakeOcrServer(string reply)
            {
                Port = NetTests.FreePort();
                _listener.Prefixes.Add($"http://localhost:{Port}/");
                _listener.Start();
                new Thread(() =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        try { ctx = _listener.GetContext(); } catch { return; }
                        var bytes = Encoding.UTF8.GetBytes(reply);
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => _listener.Close();
        }

        /// <summary>Points Image2Helper at the fake server (the port the started exe would get).</summary>
        private static void UseServer(FakeOcrServer server)
        {
            typeof(Image2Helper).GetField("_port", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, server.Port);
        }

        // The reply parsing of GetOcrResult (result= with _EAT_NEWLINE_, exception=, retries)
        // cannot run here: the method names the assist window for its alerts, a WPF Window that
        // Mono cannot load, so the whole method fails to compile.
        [Fact]
        public void OcrServerRunningTest()
        {
            // Only an exact "OK" from /test/running marks the server up.
            using (var server = new FakeOcrServer("OK"))
            {
                UseServer(server);
                Assert.True(Image2Helper.Test());
            }
            using (var server = new FakeOcrServer("OK\r\n"))
            {
                UseServer(server);
                Assert.False(Image2Helper.Test());
            }
            // No server on the port: down.
            Assert.False(Image2Helper.Test());
        }

        /// <summary>A column region of the drawn chat row, with no margins (the box is the ink).</summary>
        private static ChatColRegion Column(int order, ChatRowRegion row, Rectangle r, RgbBitmapDataHelper data, SumArray sums)
        {
            var box = new ImageRegion(r.Top, r.Bottom - 1, r.Left, r.Right - 1);
            return ChatColRegion.Create(order, row, box, 0, 0, data, Color.FromArgb(255, 255, 255), sums);
        }

        [Fact]
        public void ColumnRegionsAreImageOrText()
        {
            var tall = new Rectangle(10, 5, 70, 60);
            var line = new Rectangle(100, 20, 80, 12);
            var outline = new Rectangle(10, 70, 30, 30);
            var filled = new Rectangle(100, 70, 30, 30);
            using (var bmp = new Bitmap(200, 110, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, tall);
                    using (var grey = new SolidBrush(Color.FromArgb(50, 60, 70))) g.FillRectangle(grey, line);
                    g.DrawRectangle(Pens.Black, outline.X, outline.Y, outline.Width - 1, outline.Height - 1);
                    g.FillRectangle(Brushes.Black, filled);
                }
                ImageHelper.DoWithDataHelper(bmp, data =>
                {
                    var sums = SumArray.GetSumArray(data, Color.FromArgb(255, 255, 255));
                    var row = new ChatRowRegion { RowRegion = new ImageRegion(0, 109, 0, 199) };
                    // 50 pixels high or more: a picture; a wide line: text, with its darkest colour.
                    var picture = Column(0, row, tall, data, sums);
                    var text = Column(1, row, line, data, sums);
                    Assert.Equal(ColRegionTypeEnum.Image, picture.RegionType);
                    Assert.Equal(ColRegionTypeEnum.Text, text.RegionType);
                    Assert.Equal(Color.FromArgb(50, 60, 70), text.DarkMostColorExcepBackColor);
                    // A short squarish column is a picture only when under 15% of it is background.
                    Assert.Equal(ColRegionTypeEnum.Text, Column(2, row, outline, data, sums).RegionType);
                    Assert.Equal(ColRegionTypeEnum.Image, Column(3, row, filled, data, sums).RegionType);
                    // A picture at the end of the row counts 1 in the row's picture/emoji count.
                    row.Colums = new[] { picture, text };
                    Assert.Equal(1, row.CalcImageAndEmojiColCount());
                });
            }
        }

        [Fact]
        public void CopiedLineGetsEmojiTextAtItsSpace()
        {
            var left = new Rectangle(10, 20, 30, 12);
            var emoji = new Rectangle(50, 18, 16, 16);
            var right = new Rectangle(80, 20, 30, 12);
            using (var bmp = new Bitmap(120, 40, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, left);
                    g.FillRectangle(Brushes.Black, right);
                    g.FillRectangle(Brushes.Orange, emoji);
                }
                ImageHelper.DoWithDataHelper(bmp, data =>
                {
                    var sums = SumArray.GetSumArray(data, Color.FromArgb(255, 255, 255));
                    var row = new ChatRowRegion { RowRegion = new ImageRegion(0, 39, 0, 119) };
                    var face = Column(1, row, emoji, data, sums);
                    face.RegionType = ColRegionTypeEnum.Emoji;
                    face.OcrResult = new ChatColRegion.ColOcrResult(new OcrResult { Text = "微笑" });
                    row.Colums = new[] { Column(0, row, left, data, sums), face, Column(2, row, right, data, sums) };
                    // The copy leaves spaces where the emoji was: a line with too few of them is not
                    // this row; on the next one the emoji's text goes in at the second space.
                    var lines = new[] { "ab cd", "ab   cd" };
                    var args = new object[] { lines, 0, row, 0 };
                    var fixRow = typeof(ClipboardStatementFixer).GetMethod("FixEmojiOfOneRow", BindingFlags.NonPublic | BindingFlags.Static);
                    Assert.True((bool)fixRow.Invoke(null, args));
                    Assert.Equal(new[] { "ab cd", "ab 【微笑】  cd" }, lines);
                    Assert.Equal(2, args[1]);
                });
            }
        }

        /// <summary>
        /// The older Tesseract path reads a column again with the English engine only when the
        /// Chinese engine's text is English: letters and no Chinese character anywhere.
        /// </summary>
        [Fact]
        public void TesseractRetriesInEnglishOnlyForTextWithoutChinese()
        {
            var isEnglish = typeof(Ocr).GetMethod("FistTryIsEnglish", BindingFlags.NonPublic | BindingFlags.Static);
            bool Retry(string text) => (bool)isEnglish.Invoke(null, new object[] { new OcrResult { Text = text } });

            Assert.True(Retry("ok，yes！"));
            Assert.False(Retry("ab中"));
            Assert.False(Retry("中ab"));
            Assert.False(Retry("123"));
        }
    }
}
