/*
 * Debug helpers that run the chat-screenshot analyzer and make its output visible by drawing
 * colored boxes onto the analyzed bitmap. Each drawing helper wraps its loops in
 * ImageHelper.Modify on the result's Image and then passes that same image to
 * ImageHelper.KeepLastWindowWhiteBg. Test feeds a bitmap through ChatRecordImageAnalyzer.Analyze
 * into DrawAnalyzeResult. TestSizeRange folds column measurements from sample screenshots into
 * shared running minimum and maximum counters through JiChat. TextReg draws OCR symbol boxes and
 * then opens the recognized text with its confidences in Notepad.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Windows;
using EaseTalk.Ui.Client.OcrClient.Properties;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.WpfExtensions;
using OcrClientLib;

namespace EaseTalk.QnOcr.Chat
{
    internal static class ChatRecordImageAnalyzeTestor
    {
        #region ---  区块  ---
        /// <summary>
        /// Handles Emoji columns only. For each one it draws the margin-trimmed box in blue and the
        /// full column region in red, and appends the column's OCR text to s. A line break is added
        /// after every row, even a row with no emoji, so the logged text has one line per row.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void DoDrawMargins(ChatRegionAnalyzeResult a)
        {
            var img = a.Image;
            ImageHelper.Modify(img, data =>
            {
                string s = "";
                foreach (var row in a.RowRegions)
                {
                    foreach (var col in row.DetailColumns)
                    {
                        if (col.RegionType == ColRegionTypeEnum.Emoji)
                        {
                            s += " " + col.OcrResult.Text;
                            // The inner box keeps ColumnStart and ColumnEnd and only moves the top
                            // and bottom edges inward. Example: rows 100 to 140 with TopMargin 5
                            // and BottomMargin 3 give a blue box over rows 105 to 137.
                            data.DrawRegion(
                                new ImageRegion(col.ColRegion.RowStart + col.TopMargin,
                                col.ColRegion.RowEnd - col.BottomMargin,
                                col.ColRegion.ColumnStart,
                                col.ColRegion.ColumnEnd),
                                Color.Blue
                                );


                            data.DrawRegion(
                                col.ColRegion,
                                Color.Red
                                );
                        }
                    }
                    s += "\r\n";
                }
                Log.Info(s);
            });
            ImageHelper.KeepLastWindowWhiteBg(img);
        }

        #endregion

        #region ---  图片最低最高测试  ---
        /// <summary>
        /// Only i6 and i7 are analyzed. Both results feed the same counters through ref, so the
        /// message reports extremes across both images rather than per image.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void TestSizeRange(Bitmap img)
        {
            var i1 = new Bitmap(
              System.IO.Path.Combine(Tools.ChatImageSampleDir, "djz_new1707079675373850194.png"));
            var i2 =
                new Bitmap(System.IO.Path.Combine(Tools.ChatImageSampleDir, "djz_new1707079678623876720.png"));
            var i3 =
                new Bitmap(Path.Combine(Tools.ChatImageSampleDir, @"SampleHeartbeat.png"));
            var i4 = new Bitmap(Path.Combine(Tools.ChatImageSampleDir, @"SampleImage.png"));
            var i6 = new Bitmap(Path.Combine(Tools.ChatImageSampleDir, @"sample12.png"));
            var i7 = new Bitmap(Path.Combine(Tools.ChatImageSampleDir, @"sample13.png"));

            // The maxima start at 0 and the minima at 1000, or 10000 for area. The first measured
            // value that crosses a starting value replaces it.
            int maxH = 0;
            int minH = 1000;

            int maxW = 0;
            int minW = 1000;

            int maxM = 0;
            int minM = 1000;

            int maxA = 0;
            int minA = 10000;

            var res6 = ChatRecordImageAnalyzer.Analyze(i6);
            JiChat(res6, ref maxH, ref minH, ref maxW, ref minW, ref maxM, ref minM, ref maxA, ref minA);
            var res7 = ChatRecordImageAnalyzer.Analyze(i7);
            JiChat(res7, ref maxH, ref minH, ref maxW, ref minW, ref maxM, ref minM, ref maxA, ref minA);
            var msg = $"(maxH, minH, maxW, minW, maxM, minM, maxA, minA):({maxH}, {minH}, {maxW}, {minW}, {maxM}, {minM}, {maxA}, {minA})";
            MessageBox.Show(msg);
            Log.Info(msg);

        }
        /// <summary>
        /// Widens the given ranges with every detail column of one analysis result and outlines
        /// each column on its image. The ref parameters are copied into locals because C# does not
        /// allow a lambda to capture a ref parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void JiChat(ChatRegionAnalyzeResult a, ref int maxH, ref int minH, ref int maxW, ref int minW,
            ref int maxM, ref int minM, ref int maxA, ref int minA)
        {
            var img = a.Image;

            int maxH2 = maxH;
            int minH2 = minH;

            int maxW2 = maxW;
            int minW2 = minW;

            int maxM2 = maxM;
            int minM2 = minM;

            int maxA2 = maxA;
            int minA2 = minA;
            ImageHelper.Modify(img, data =>
            {
                foreach (var row in a.RowRegions)
                {
                    foreach (var col in row.DetailColumns)
                    {
                        var rr = col.ColRegion;

                        if (rr.Width < minW2) minW2 = rr.Width;
                        if (rr.Width > maxW2) maxW2 = rr.Width;

                        if (rr.Height < minH2) minH2 = rr.Height;
                        if (rr.Height > maxH2) maxH2 = rr.Height;

                        // m subtracts only the top margin from the column height, not the bottom
                        // one. Example: Height 40 and TopMargin 5 give m = 35, and with Width 20
                        // the area s is 700.
                        int m = rr.Height - col.TopMargin;

                        if (m > maxM2)
                            maxM2 = m;
                        if (m < minM2)
                            minM2 = m;

                        int s = m * rr.Width;
                        if (s > maxA2)
                            maxA2 = s;
                        if (s < minA2)
                            minA2 = s;


                        // Draws the blue inner box first and the red full region second, as in
                        // DoDrawMargins.
                        data.DrawRegion(
                            new ImageRegion(col.ColRegion.RowStart + col.TopMargin,
                            col.ColRegion.RowEnd - col.BottomMargin,
                            col.ColRegion.ColumnStart,
                            col.ColRegion.ColumnEnd),
                            Color.Blue
                            );


                        data.DrawRegion(
                            col.ColRegion,
                            Color.Red
                            );
                    }
                }
            });
            // The locals are updated inside the delegate passed to Modify. They are therefore
            // copied back to the ref parameters only after that call returns.
            minW = minW2;
            maxW = maxW2;
            minH = minH2;
            maxH = maxH2;
            minM = minM2;
            maxM = maxM2;
            maxA = maxA2;
            minA = minA2;
            ImageHelper.KeepLastWindowWhiteBg(img);
        }

        #endregion


        #region ---  屏幕文本识别  ---

        // 文本识别测试
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void TextReg(List<Ocr.OcrRowResult> results, ChatRegionAnalyzeResult a, int withConfidence)
        {
            // Boxes are drawn onto the image before the text report is built and shown.
            RedrawRegion(results, a);
            LogText(results, a, withConfidence);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void LogText(List<Ocr.OcrRowResult> results, ChatRegionAnalyzeResult a, int withConfidence)
        {


            // Builds a report with one header line showing withConfidence. For each OCR row it
            // adds the mean confidence with two decimals, the row's symbols joined into one line,
            // and then each symbol with its own confidence.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"识别结果,confidence:{withConfidence}");
            foreach (var item in results)
            {
                sb.Append("合并行文本，平均置信度:" + item.MeanConfidence.ToString("0.00")+"\r\n");
                foreach (var kk in item.SymbolResults)
                {
                    sb.Append(kk.Text);
                }
                sb.AppendLine();
                foreach (var kk in item.SymbolResults)
                {
                    sb.Append($"字符{kk.Text},置信度:{kk.Confidence} ");
                }
                sb.AppendLine();
            }
            Util.ShowStringWithNotePad(sb.ToString());
        }

        // 绘制扫到的文本区域
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void RedrawRegion(List<Ocr.OcrRowResult> results, ChatRegionAnalyzeResult a)
        {
            ImageHelper.Modify(a.Image, data =>
            {
                // x flips after every symbol that has a region, and the flip carries across rows.
                // A box is drawn only while x is false, so the 1st, 3rd, 5th and later boxed
                // symbols are outlined, always in red. Example: symbols A, B, a null region, then
                // C: A is drawn, B is skipped, the null one is passed over without flipping, and C
                // is drawn.
                bool x = false;
                foreach (var item in results)
                {
                    foreach (var kk in item.SymbolResults)
                    {
                        if (kk.Region == null)
                        {
                            continue;
                        }
                        if (!x)
                        {
                            data.DrawRegion(kk.Region, x ? Color.Blue : Color.Red);
                        }

                        x = !x;
                    }
                }
            });
            ImageHelper.KeepLastWindowWhiteBg(a.Image);
        }

        #endregion


        #region ---  分析聊天记录区域  ---
        /// <summary>
        /// Entry point: analyzes the bitmap and then outlines the result on it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Test(Bitmap img)
        {
            DrawAnalyzeResult(img);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void DrawAnalyzeResult(Bitmap a)
        {
            var r = ChatRecordImageAnalyzer.Analyze(a);
            DrawAnalyzeResult(r);
        }
        /// <summary>
        /// Walks Colums (not DetailColumns) of each row. For every column it draws the
        /// margin-trimmed box in blue and then the full region colored by type: yellow for Emoji,
        /// red for Text, and green for any other type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DrawAnalyzeResult(ChatRegionAnalyzeResult a)
        {
            ImageHelper.Modify(a.Image, data =>
              {

                  foreach (var row in a.RowRegions.xSafeForEach())
                  {
                      foreach (var col in row.Colums.xSafeForEach())
                      {
                          data.DrawRegion(
                              new ImageRegion(col.ColRegion.RowStart + col.TopMargin,
                              col.ColRegion.RowEnd - col.BottomMargin,
                              col.ColRegion.ColumnStart,
                              col.ColRegion.ColumnEnd),
                              Color.Blue
                              );
                          if (col.RegionType == ColRegionTypeEnum.Emoji)
                          {
                              data.DrawRegion(
                                  col.ColRegion,
                                  Color.Yellow
                                  );
                          }
                          else if(col.RegionType== ColRegionTypeEnum.Text)
                          {
                              data.DrawRegion(
                                  col.ColRegion,
                                  Color.Red
                                  );
                          }
                          else
                          {
                              data.DrawRegion(
                                  col.ColRegion,
                                  Color.Green
                                  );
                          }
                      }
                  }
              });
            // Called after Modify returns, so it receives the image with all boxes already drawn.
            ImageHelper.KeepLastWindowWhiteBg(a.Image);
        } 
        #endregion
    }
}
