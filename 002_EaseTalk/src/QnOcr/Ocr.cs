/*
 * Turns regions of a chat screenshot, as found by ChatRecordImageAnalyzer, into recognized text
 * using Tesseract engines, a remote Image2Helper service or pooled row recognizers. One path works
 * per row: it builds a separate Ocr (each with its own chi_sim LSTM engine) for every row,
 * binarizes the shared image and runs DoOcrPerRow for the rows in parallel. The other paths work
 * per text column: each ChatColRegion is cropped out of the source bitmap with its background
 * colour whitened, the crops are recognized in parallel, and results are written back onto the
 * regions by index and saved to QnColRegionOcrCache. Because crops and regions are paired by
 * position, the lists must keep the same order from GetTextRegions through cropping to
 * recognition.
 */
using EaseTalk.QnOcr.Chat;
using EaseTalk.QnOcr.Image2;
using ErenLib;
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Tesseract;

namespace EaseTalk.QnOcr
{
    /// <summary>
    /// 仅支持聊天记录的Ocr，离开聊天记录的分析环境，将会导致不可预知的结果。
    /// </summary>
    partial class Ocr
    {
        /// <summary>
        /// Result of recognizing one chat row: Region is the row's region, Text and MeanConfidence
        /// come from the whole Tesseract page, and SymbolResults holds one entry per recognized
        /// symbol.
        /// </summary>
        public class OcrRowResult
        {
            public ImageRegion Region;
            public string Text;
            public double MeanConfidence;
            public OcrSymbolResult[] SymbolResults;
        }

        /// <summary>
        /// 行识别。传入bitmap的对象非常复杂，多种色彩，针对传入的是原始的Bitmap而不是已分析好的。
        /// 需并行识别的版本
        /// </summary>
        /// <param name="r">图片返回结果</param>
        public static List<OcrRowResult> DoOcr(ChatRegionAnalyzeResult r, out int timeMs)
        {
            // The per-row bitmaps are taken from r.Image before it is replaced below, and
            // bmpArr[a] is paired with RowRegions[a] by index.
            var bmpArr = r.Image.SplitAnalyzer(r.RowRegions.Count);
            // One Ocr per row, because DoOcrPerRow uses the instance's own engine and the rows run
            // in parallel. Engine creation happens before startTime, so it is not counted in
            // timeMs.
            Ocr[] ocrArr = InitOcr(r.RowRegions.Count);

            var startTime = DateTime.Now;
            var currImage = r.Image;
            // r.Image is swapped for a black-and-white version. The old bitmap is disposed only
            // when a different object came back; disposing the returned one would leave r.Image
            // unusable.
            r.Image = ImageHelper.ToBinaryBlackWhite(r.Image);
            if (r.Image != currImage)
            {
                currImage.Dispose();
            }

            // Rows are added in completion order, not row order, so callers should match results
            // by OcrRowResult.Region. A row that throws is logged and left out, so the list can be
            // shorter than RowRegions.
            var results = new List<OcrRowResult>();
            Parallel.For(0, r.RowRegions.Count, a =>
            {
                try
                {
                    var rowResult = ocrArr[a].DoOcrPerRow(r.RowRegions[a], bmpArr[a]);
                    lock (results)
                    {
                        results.Add(rowResult);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            });
            // Engines are released here once every row has finished; the finalizer skips engines
            // already disposed.
            foreach (var ocr in ocrArr)
            {
                ocr._engine.Dispose();
            }
            Util.WriteTimeElapsed(startTime, "DoOcrPwrRow");
            timeMs = (int)(DateTime.Now - startTime).TotalMilliseconds;
            return results;
        }

        public static void Trim(Bitmap img)
        {
        }

        public static string DoOcrColor()
        {
            return "";
        }


        public static void OcrColumnOfRowParallel(List<ChatColRegion> crlist, Bitmap img, Color backColor)
        {
            // Crops are made in the same order as crlist, so the results from the list overload
            // can be assigned by index; the assert checks that all three counts agree before that
            // pairing.
            var imagelist = GetImageListToOcr(crlist, img, backColor);
            var colresultList = OcrColumnOfRowParallel(imagelist);
            Util.Assert(
                imagelist.Count == crlist.Count && imagelist.Count == colresultList.Count
                );
            for (int i = 0; i < crlist.Count; i++)
            {
                crlist[i].OcrResult = new ChatColRegion.ColOcrResult(colresultList[i]);
            }
        }


        private static List<Bitmap> GetImageListToOcr(List<ChatColRegion> a, Bitmap b, Color c)
        {
            List<Bitmap> imglist = new List<Bitmap>();
            // All crops are made inside one DoWithDataHelper callback, which supplies the pixel
            // helper used by GetImageToOcr. The returned list has one bitmap per region, in region
            // order.
            ImageHelper.DoWithDataHelper(b, bd =>
            {
                foreach (ChatColRegion reg in a)
                {
                    Bitmap img = GetImageToOcr(reg, bd, c);
                    imglist.Add(img);
                }
            });
            return imglist;
        }

        /// <summary>
        /// 对单个ChatColRegion图片进行处理。
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c">被预识别的东西的背景色，即细节的文本的背景色</param>
        /// <returns></returns>
        private static Bitmap GetImageToOcr(ChatColRegion a, RgbBitmapDataHelper b, Color c)
        {
            Bitmap newimg = null;
            byte br = c.R;
            byte bg = c.G;
            byte bb = c.B;
            byte width = 2;
            // TightRegion is tried first. If it is under 6 pixels tall, the wider ColRegion is
            // used, and if that is also under 6 the crop width argument rises from 2 to 4.
            var img = a.TightRegion.Region;
            if (img.Height < 6) // “2  3”是只有极少数像素的区域，故直接用最大边。用较小的代替。
            {
                img = a.ColRegion;
                if (img.Height < 6)
                {
                    width = 4;
                }
            }
            // The region is widened by one pixel on every side, e.g. rows 10..20 and columns
            // 30..80 become rows 9..21 and columns 29..81.
            ImageRegion newRegion = new ImageRegion(img.RowStart - 1, img.RowEnd + 1, img.ColumnStart - 1, img.ColumnEnd + 1);
            // Crop is given white as its colour and the chosen width. The callback turns only
            // pixels that exactly match the background colour white, e.g. with background
            // (245,245,245) that pixel becomes (255,255,255) while (244,245,245) is kept; alpha is
            // not changed.
            newimg = b.Crop(newRegion, System.Drawing.Color.FromArgb(255, 255, 255), width, (int rin, int cl, ref byte r, ref byte g, ref byte bl, ref byte ba) =>
            {
                if (br == r && bg == g && bb == bl)
                {
                    r = 255; g = 255; bl = 255;
                }
            });
            return newimg;
        }

        /// <summary>
        /// 对ChatColRegion列表的图片进行处理。
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c">被预识别的东西的背景色，即细节的文本的背景色</param>
        /// <returns></returns>
        private static List<Bitmap> PrepareImageListToOcr(List<ChatColRegion> a, Bitmap b, Color c, bool autoResize = true)
        {
            List<Bitmap> imglist = new List<Bitmap>();
            ImageHelper.DoWithDataHelper(b, bd =>
            {
                foreach (ChatColRegion reg in a)
                {
                    // Cropping goes through GetImageToOcr, so this list gets the same whitened
                    // crops as GetImageListToOcr before any resizing.
                    Bitmap img = GetImageToOcr(reg, bd, c);
                    // With autoResize, crops shorter than 28 pixels are scaled up to a height of
                    // 28 with the aspect ratio kept, e.g. a 14x50 crop gives multi 2.0 and becomes
                    // 100x28; taller crops are left as they are.
                    if (autoResize)
                    {
                        int w = 28;
                        if (img.Height < w)
                        {
                            double multi = w * 1.0 / img.Height;
                            int newwidth = (int)Math.Round(multi * img.Width);
                            img = ImageHelper.ResizeImage(img, newwidth, w, true);
                        }
                    }
                    imglist.Add(img);
                }
            });
            return imglist;
        }


        /// <summary>
        /// 对单个ChatColRegion图片进行处理。
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="c">被预识别的东西的背景色，即细节的文本的背景色</param>
        /// <returns></returns>
        private static Bitmap PrepareImageToOcr(ChatColRegion a, RgbBitmapDataHelper b, Color c)
        {
            Bitmap newimg = null;
            byte br = c.R;
            byte bg = c.G;
            byte bb = c.B;

            var test = a.DarkMostColorExcepBackColor;
            // min is the smallest channel of the darkest non-background colour and becomes the
            // zero point of the grey scale below.
            byte min = MinRgb(test.R, test.G, test.B);
            // Starts at 1 here, not 2 as in GetImageToOcr; it becomes 4 only when both candidate
            // regions are under 6 pixels tall.
            byte width = 1;
            var img = a.TightRegion.Region;
            if (img.Height < 6) // “2  3”是只有极少数像素的区域，故直接用最大边。用较小的代替。
            {
                img = a.ColRegion;
                if (img.Height < 6) // “2  3”是只有极少数像素的区域，故直接用最大边。用较小的代替。
                {
                    width = 4;
                }
            }
            ImageRegion newRegion = new ImageRegion(img.RowStart-1, img.RowEnd+1, img.ColumnStart-1, img.ColumnEnd+1);
            newimg = b.Crop(newRegion, System.Drawing.Color.FromArgb(255, 255, 255), width, (int rin, int cl, ref byte r, ref byte g, ref byte bl, ref byte ba) =>
            {
                if (br == r && bg == g && bb == bl)
                {
                    r = 255; g = 255; bl = 255;
                }
                else
                {
                    // Non-background pixels become grey equal to their smallest channel minus min,
                    // worked out in int so it can go negative and is then clamped to 0. With
                    // darkest colour (30,40,50) min is 30, so pixel (200,180,220) becomes 150 and
                    // pixel (20,25,30) becomes 0.
                    int grey = MinRgb(r, g, bl) - min;
                    if (grey < 0) grey = 0;
                    r = (byte)grey; g = (byte)grey; bl = (byte)grey;
                }
            });

            return newimg;
        }


        /// <summary>
        /// 取RGB三个分量中的最小值
        /// </summary>
        private static byte MinRgb(byte r, byte g, byte b)
        {
            // Example: (200,180,220) returns 180. Ties return the shared value.
            byte min = r;
            if (g < min) min = g;
            if (b < min) min = b;
            return min;
        }


        /// <summary>
        /// 分析某一聊天区域图片
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        public static ChatRegionAnalyzeResult Analyze(Bitmap img)
        {
            // Produces the row and column regions, background colour and image that the OCR
            // methods take as input.
            ChatRegionAnalyzeResult cr = ChatRecordImageAnalyzer.Analyze(img);
            return cr;
        }


        /// <summary>
        /// 检测某一行元素，比如英文元素等，然后进行ocr识别
        /// </summary>
        /// <param name="r"></param>
        /// <param name="rowbmp"></param>
        /// <returns></returns>
        public OcrRowResult DoOcrPerRow(ChatRowRegion r, Bitmap rowbmp)
        {
            OcrRowResult rowResult = new OcrRowResult();
            rowResult.Region = r.RowRegion;

            List<OcrSymbolResult> list = new List<OcrSymbolResult>();
            // Tesseract only reads the rectangle from GetRect, and SingleLine mode treats it as
            // one text line.
            var rect = GetRect(r);
            using (Page page = _engine.Process(rowbmp, rect, PageSegMode.SingleLine))
            {
                rowResult.Text = page.GetText();
                rowResult.MeanConfidence = page.GetMeanConfidence();

                // The iterator walks every symbol of the page. The do-while reads the first symbol
                // before the first Next call, so Begin must come first.
                using (var iter = page.GetIterator())
                {
                    iter.Begin();

                    do
                    {
                        OcrSymbolResult rs = new OcrSymbolResult();
                        rs.Text = iter.GetText(PageIteratorLevel.Symbol);

                        // The last symbol of each word gets "\r\n" appended, so joining the symbol
                        // texts puts each word on its own line.
                        if (iter.IsAtFinalOf(PageIteratorLevel.Word, PageIteratorLevel.Symbol))
                        {
                            rs.Text = rs.Text + "\r\n";
                        }
                        rs.Confidence = iter.GetConfidence(PageIteratorLevel.Symbol);
                        // Region is set only when Tesseract gives a bounding box for the symbol;
                        // otherwise it keeps its default value.
                        if (iter.TryGetBoundingBox(PageIteratorLevel.Symbol, out var bounds))
                        {
                            rs.Region = new ImageRegion(bounds);
                        }
                        list.Add(rs);
                    } while (iter.Next(PageIteratorLevel.Symbol));
                }
            }
            rowResult.SymbolResults = list.ToArray();
            return rowResult;
        }

        private Rect GetRect(ChatRowRegion r)
        {
            // The row region is widened by 2 pixels on each side as Rect(x, y, width, height),
            // e.g. ColumnStart 10, RowStart 5, Width 100, Height 20 gives Rect(8, 3, 104, 24). The
            // values are not clamped to the bitmap edges.
            var rect = new Rect(r.RowRegion.ColumnStart - 2, r.RowRegion.RowStart - 2, r.RowRegion.Width + 4, r.RowRegion.Height + 4);
            return rect;
        }


        public static void OcrColumnOfRowParallel2(List<ChatColRegion> ccrlist, Bitmap img, Color backColor)
        {
            // When the service check fails, no cropping is done and every region keeps its
            // existing OcrResult.
            if (!Image2Helper.IsServerOk)
            {
                return;
            }
            var imagelist = GetImageListToOcr(ccrlist, img, backColor);
            Parallel.For(0, imagelist.Count, idx =>
            {
                // Each crop is disposed once its request finishes. A null result leaves the region
                // unchanged and nothing is cached; each index is written by one iteration only.
                using (var t = imagelist[idx])
                {
                    var result = Image2Helper.GetOcrResult(t, 2);

                    if (result != null)
                    {
                        ccrlist[idx].OcrResult = new ChatColRegion.ColOcrResult(result);
                        QnColRegionOcrCache.Save(ccrlist[idx]);
                    }
                }
            });

        }

        public static void DoOcrParallelOld(List<ChatColRegion> ccrlist, Bitmap img, Color backColor)
        {
            var blist = GetImageListToOcr(ccrlist, img, backColor);
            Parallel.For(0, blist.Count, idx =>
            {
                // The worker thread's priority is lowered for the recognition and put back after
                // the try/catch, which also runs when an exception was logged, because the catch
                // does not rethrow.
                System.Threading.ThreadPriority origin = System.Threading.Thread.CurrentThread.Priority;
                System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Lowest;
                try
                {
                    // A Chinese recognizer is obtained through WaitForQueue and released by the
                    // using block after the region is stored.
                    using (ChiSimRowOcr chiOcr = ChiSimRowOcr.WaitForQueue())
                    {
                        var bmp = blist[idx];
                        var result = chiOcr.Process(bmp);
                        // The Chinese result is kept unless FistTryIsEnglish says it looks like
                        // plain English, in which case the same crop is run again with an English
                        // recognizer and that result replaces it.
                        if (FistTryIsEnglish(result))
                        {
                            using (EngRowOcr engOcr = EngRowOcr.WaitForQueue())
                            {
                                result = engOcr.Process(bmp);
                            }
                        }

                        ccrlist[idx].OcrResult = new ChatColRegion.ColOcrResult(result);
                        QnColRegionOcrCache.Save(ccrlist[idx]);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                System.Threading.Thread.CurrentThread.Priority = origin;
            });
        }

        /// <summary>
        /// 只有英文才能被猜，其它直接失败
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private static bool FistTryIsEnglish(OcrResult result)
        {
            // The result is true only when the text has an ASCII letter and no non-punctuation
            // character above 256. For example, "ab" gives true, while "ab中", "中ab" and "123" give
            // false.
            bool isen = false;
            var t = result.Text;
            bool hasen = false;
            foreach (char tc in t)
            {
                if (tc > 256 && !char.IsPunctuation(tc))
                {
                    // Leaving the loop here also clears any letter found earlier, so one wide
                    // character after the letters still gives false.
                    hasen = false;
                    break;
                }
                if (!hasen)
                {
                    if ((tc >= 'a') && (tc <= 'z') || (tc >= 'A') && (tc <= 'Z'))
                    {
                        hasen = true;
                    }
                }
            }
            return hasen;
        }


        public static void CmdLineOcrTest(Bitmap img)
        {
            // Debug path: analyzes the image, saves each text crop through SaveImage with a null
            // argument, and then shows the analyzed image.
            ChatRegionAnalyzeResult r = ChatRecordImageAnalyzer.Analyze(img);
            List<ChatColRegion> ccrlist = GetTextRegions(r);
            var imglist = GetImageListToOcr(ccrlist, img, r.BackColor);
            foreach (var reg in imglist)
            {
                ImageHelper.SaveImage(reg, null);
            }

            ImageHelper.ShowDebugImage(r.Image, null);
        }


        private static List<ChatColRegion> GetTextRegions(ChatRegionAnalyzeResult r)
        {
            List<ChatColRegion> ccrlist = new List<ChatColRegion>();
            // Walks rows in order and columns within each row, keeping only Text regions; this
            // order is what the index pairing of crops and results relies on.
            foreach (var row in r.RowRegions)
            {
                foreach (var col in row.Colums)
                {
                    if (col.RegionType == ColRegionTypeEnum.Text)
                    {
                        ccrlist.Add(col);
                    }
                }
            }

            return ccrlist;
        }

        private static void ShowResult(ChatRegionAnalyzeResult a, DateTime b, DateTime c)
        {
            StringBuilder sb = new StringBuilder();
            // Both durations are measured from their start time to now, so when the same time is
            // passed twice, as GetEntireResult does, the two figures are about equal.
            sb.AppendLine(string.Format($"取连续行({(DateTime.Now - b).TotalMilliseconds})毫秒，IoU分析消耗({(DateTime.Now - c).TotalMilliseconds})毫秒"));


            foreach (var row in a.RowRegions)
            {

                foreach (var col in row.Colums)
                {
                    switch (col.RegionType)
                    {
                        case ColRegionTypeEnum.Emoji:
                            sb.Append(" (Emoji抓住了" + col.OcrResult.Text + ")");
                            break;
                        case ColRegionTypeEnum.Image:
                            sb.Append(" (Image)");
                            break;
                        case ColRegionTypeEnum.Text:
                            {
                                // Text regions print the recognition time, mean confidence and
                                // text taken from the OcrResult in OcrResult.Tag.
                                OcrResult ocr = col.OcrResult.Tag as OcrResult;
                                sb.Append(string.Format(" (Text({0}ms)({1}%)[{2}])", ocr.TimeElapseMs, ocr.MeanConfidence, ocr.Text));
                            }
                            break;
                        default:
                            sb.Append(" (DefaultNoCase)");
                            break;
                    }
                }
                sb.AppendLine();
            }
            System.Windows.MessageBox.Show(sb.ToString());
        }

        /// <summary>
        /// 获取对应的位置，当该位置的分析结果小于阈值时进行返回
        /// </summary>
        /// <param name="a"></param>
        /// <param name="threshold"></param>
        /// <returns></returns>
        private static string GetErrorInfo(OcrResult a, double threshold)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            sb.Append("存在低于阈值的：");
            // Each symbol below the threshold is appended as text(confidence), e.g. with threshold
            // 0.8 a symbol "好" at 0.5 adds "好(0.5)"; the string always starts with a line break
            // and the label, and ends with "?" and a line break.
            foreach (var text in a.Symbols)
            {
                if (text.Confidence < threshold)
                {
                    sb.Append(string.Format("{0}({1})", text.Text, text.Confidence));
                }
            }
            sb.AppendLine("?");
            return sb.ToString();
        }

        /// <summary>
        /// 获取对应的结果，测试方法
        /// </summary>
        /// <param name="img"></param>
        public static void GetEntireResult(Bitmap img)
        {
            ChatRegionAnalyzeResult r = ChatRecordImageAnalyzer.Analyze(img);

            List<ChatColRegion> ccrlist = GetTextRegions(r);

            var startTime = DateTime.Now;
            // Uses the service path, so if the service check fails the Text regions show whatever
            // OcrResult they already had.
            OcrColumnOfRowParallel2(ccrlist, img, r.BackColor);
            ShowResult(r, startTime, startTime);
        }



        public static void SaveSingleCharPic(Bitmap img)
        {
        }

        /// <summary>
        ///ocr引擎初始化。
        /// </summary>
        public Ocr()
        {
            // Each instance loads its own chi_sim engine in LSTM-only mode with an empty data
            // path, so creating one per row costs an engine load per row.
            _engine = new TesseractEngine("", "chi_sim", EngineMode.LstmOnly);
        }
        private TesseractEngine _engine;

        /// <summary>
        /// The finalizer releases the engine if it has not been disposed already.
        /// </summary>
        ~Ocr()
        {
            // Engines from DoOcr are already disposed when this runs, which is why IsDisposed is
            // checked first.
            if (_engine != null && !_engine.IsDisposed)
            {
                _engine.Dispose();
            }
        }

        public static void Test()
        {
            string imageFile = @"C:\Users\demo\OneDrive\软件开发\各种测试\造字方式 hiero\rawimg\image3.png";

            // Times engine start-up, image loading and recognition separately and writes them with
            // the recognized symbols to the trace output.
            var nowtime = DateTime.Now;
            try
            {
                using (var engine = new TesseractEngine("", "chi_sim", EngineMode.LstmOnly))
                {
                    Trace.WriteLine("初始化完成 " + (DateTime.Now - nowtime).TotalMilliseconds.ToString());
                    var t1 = DateTime.Now;
                    using (Pix img = Pix.LoadFromFile(imageFile))
                    {
                        Trace.WriteLine("LoadFromFile " + (DateTime.Now - t1).TotalMilliseconds.ToString());
                        var t2 = DateTime.Now;
                        using (var page = engine.Process(img))
                        {
                            var text = page.GetText();
                            Trace.WriteLine("Process " + (DateTime.Now - t2).TotalMilliseconds.ToString());
                            Trace.WriteLine("平均值 " + page.GetMeanConfidence().ToString());
                            // This overload takes (message, category), so the recognized text is
                            // passed as the category argument.
                            Trace.WriteLine("最终结果如下：", text);

                            using (var iter = page.GetIterator())
                            {
                                iter.Begin(); // do this once at the beginning and then use 'Next' to advance the iterator.
                                // The nested loops walk block, paragraph, line and symbol levels;
                                // each Next call moves the iterator within the outer level given,
                                // and the innermost body prints every symbol with its confidence
                                // to two decimals.
                                do
                                {
                                    do
                                    {
                                        do
                                        {
                                            do
                                            {
                                                if (iter.IsAtBeginningOf(PageIteratorLevel.Block))
                                                {
                                                    Trace.WriteLine("");
                                                }

                                                Trace.Write(string.Format("{0}({1}) ", iter.GetText(PageIteratorLevel.Symbol), iter.GetConfidence(PageIteratorLevel.Symbol).ToString("0.00")));

                                                // A line break is written after the last word of
                                                // each text line, and "<BR>" after the last line of
                                                // each paragraph.
                                                if (iter.IsAtFinalOf(PageIteratorLevel.TextLine, PageIteratorLevel.Word))
                                                {
                                                    Trace.WriteLine("");
                                                }
                                            } while (iter.Next(PageIteratorLevel.TextLine, PageIteratorLevel.Symbol));

                                            if (iter.IsAtFinalOf(PageIteratorLevel.Para, PageIteratorLevel.TextLine))
                                            {
                                                Trace.WriteLine("<BR>");
                                            }
                                        } while (iter.Next(PageIteratorLevel.Para, PageIteratorLevel.TextLine));
                                    } while (iter.Next(PageIteratorLevel.Block, PageIteratorLevel.Para));
                                } while (iter.Next(PageIteratorLevel.Block));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
                Trace.WriteLine("Unhandled exception. " + e.Message);
                Trace.WriteLine("Make sure the tessdata folder is in the correct location.");
                Trace.WriteLine(e.ToString());
            }
            Trace.WriteLine("消耗了" + (DateTime.Now - nowtime).TotalMilliseconds);
            Trace.Write("Ended. 请到 我的文档\\trace.log 中查看结果");
        }


        internal static Ocr[] InitOcr(int len)
        {
            // Creates len independent instances, each with its own engine; len 0 gives an empty
            // array.
            Ocr[] ocrs = new Ocr[len];
            for (int idx = 0; idx < len; idx++)
            {
                ocrs[idx] = new Ocr();
            }

            return ocrs;
        }

    }
}
