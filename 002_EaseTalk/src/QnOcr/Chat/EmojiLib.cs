/*
 * Finds the emoji library file and loads it once into AllEmoji, using a copy under the app data
 * directory. If that file is missing, it first tries to copy one from the executable's directory
 * and then tries to download and unzip it. The remaining methods are sample-extraction helpers.
 * They run ChatRecordImageAnalyzer on screenshots, save each detected emoji cell as a numbered
 * bitmap, and show the analyzed image with the cell boxes drawn on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using EaseTalk.QnOcr.EaseTalkCs;
using ErenLib.Extensions;
using ErenLib.FileSerializer;
using ErenLib.Misc;
using System.IO;
using ErenLib.Net;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace EaseTalk.QnOcr.Chat
{
    static class EmojiLib
    {
        /// <summary>
        /// Stays null if loading throws or the loaded data is null, so readers must check it before
        /// use.
        /// </summary>
        public static readonly EmojiItem[] AllEmoji = null;
        static EmojiLib()
        {
            // Every exception is logged and swallowed, so a failure leaves AllEmoji null and does
            // not make the type initializer throw.
            try
            {
                // Must run before the SeriableObject is built, so the library file is in place
                // when its data is read.
                PrepareEmojiLibFile();

                const string bindFilename = Game86EngineCs.EmojiLib2_Zip_filename;

                SeriableObject<List<EmojiItem>> v = new SeriableObject<List<EmojiItem>>(bindFilename, () => new List<EmojiItem>());
                v.SaveToFile(warnSwitch: true);
                if (v != null && v.Data != null)
                    AllEmoji = v.Data.ToArray();
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex);
            }
        }
        static void PrepareEmojiLibFile()
        {
            const string dfn = Game86EngineCs.EmojiLib2_Zip_filename;
            string fn = PathEx.GetFilenameUnderAppDataDir(dfn);
            // Sources are tried in order: the copy beside the executable, then the download. The
            // download is only attempted when the copy fails, and the error is only logged when
            // both fail.
            if(!File.Exists(fn))
            {
                if(!CopyEmojiLibFromExeDir(dfn, fn))
                {
                    if(!DownChiSimOcrDataFileIfNeed(dfn, fn))
                    {
                        ErenLib.Log.Error("EmojiLib.PrepareEmojiLibFile", "全试了，用户数据设备没有表情库文件");
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool DownChiSimOcrDataFileIfNeed(string sname, string fn)
        {
            var ret = false;
            try
            {
                // The zip is saved under the app data directory as the library name with ".zip"
                // appended, and then unpacked into PathEx.DataDir.
                var localDownFn = PathEx.GetFilenameUnderAppDataDir(sname + ".zip");
                string url = "https://download.example/Game86Engine/bin/EmojiLib2.zip";
                int zipLenth = 115474;

                // The return value is ignored. Success is judged only by whether the target file
                // exists after unzipping, because DownZipDataFile returns true even when no file
                // was downloaded.
                DownZipDataFile(localDownFn, PathEx.DataDir, url, zipLenth);

                if (!File.Exists(fn))
                    throw new Exception("我勒个去，还是失败呀啊表情表情库");

                ret = true;
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex);
            }
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool DownZipDataFile(string localDownFn, string localDir, string url, int zipLenth)
        {
            var ret = false;
            try
            {
                // Only zip URLs are expected here, because the result is always handed to the
                // unzip step.
                ErenLib.Util.Assert(url.EndsWith(".zip"));
                //下载解压到指定文件夹
                NetUtil.DownFile(url, localDownFn, zipLenth);

                // Unzips only when the download left a file. The method still returns true if
                // nothing was downloaded, as long as nothing threw.
                if (File.Exists(localDownFn))
                    Zip.UnZipFile(localDownFn, localDir);

                ret = true;
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex);
            }
            return ret;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool CopyEmojiLibFromExeDir(string s, string fn)
        {
            var ret = false;
            try
            {
                var fromFilename = PathEx.GetFileNameUnderExeDir(s);
                // File.Copy is called without overwrite. The caller only comes here when the
                // destination is missing, so the copy is not blocked by an existing file.
                if (File.Exists(fromFilename))
                    File.Copy(fromFilename, fn);
                // Reports success by checking that the destination exists, not by whether a copy
                // happened. A missing source file therefore gives false.
                ret = File.Exists(fn);
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex);
            }
            return ret;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveSampleEmojiRegions()
        {
            Bitmap s1 = new Bitmap(@"d:/HHNOGKBNCPLCAPOFCLMFMDBMILKFMBLAANMH.bmp");
            Bitmap s2 = new Bitmap(@"d:/ODKFHIEGMLKOPIKHINMBIGFOGEJFLIBONFML.bmp");
            Bitmap e2 = new Bitmap(@"d:/IBHCKPHCGCFFHMMMHCGAMBKFKPOBMPPOOEDE.bmp");
            Bitmap w2 = new Bitmap(@"d:/PMFPKEHMDNALCINDNFJPAJEKJMINHKFDDNOI.bmp");
            // One counter is shared by all four images through ref, so file names keep counting up
            // across images instead of restarting at 0.
            int i = 0;
            var r1 = ChatRecordImageAnalyzer.Analyze(s1);
            SaveEmojiRegions(r1, ref i, @"d:/Img/s/");
            var r2 = ChatRecordImageAnalyzer.Analyze(s2);
            SaveEmojiRegions(r2, ref i, @"d:/Img/s/");
            var r3 = ChatRecordImageAnalyzer.Analyze(e2);
            SaveEmojiRegions(r3, ref i, @"d:/Img/s/");
            var r4 = ChatRecordImageAnalyzer.Analyze(w2);
            SaveEmojiRegions(r4, ref i, @"d:/Img/s/");


        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveSampleEmojiSquares()
        {
            Bitmap n = new Bitmap(@"d:/DACMOCINCCGNLJEOEGONBGOIFONKNJDGJMHL.bmp");
            Bitmap e = new Bitmap(@"d:/MGIFJFPGHIJNBNOCBIHFMCGCNOKFCEAHJGLH.bmp");
            int i = 0;
            var r1 = ChatRecordImageAnalyzer.Analyze(n);
            SplitEmojiSquare(r1, ref i, @"d:/Img/64/", 64, true);
            var r2 = ChatRecordImageAnalyzer.Analyze(e);
            SplitEmojiSquare(r2, ref i, @"d:/Img/64/", 64, true);

        }
        static void SplitEmojiSquare(ChatRegionAnalyzeResult r, ref int i, string dir, int len, bool turnBgBlack)
        {
            // A ref parameter cannot be captured by the lambda, so a local copy is used and then
            // written back to i after the loop.
            int index = i;
            ImageHelper.DoWithDataHelper(r.Image, bd =>
            {
                foreach (var row in r.RowRegions)
                    foreach (var dc in row.DetailColumns)
                    {
                        var r1 = dc.TightRegion.Region;

                        int ccrt, ccrb, cccl, cccr;
                        // Pads the tight emoji box to a len×len square, centred. For example, with
                        // len 64 and height 21, top = (64-21)/2 = 21 and bottom = 64-21-21 = 22,
                        // so an odd leftover pixel goes to the bottom (or to the right for width).
                        ccrt = (len - r1.Height) / 2;
                        ccrb = len - ccrt - r1.Height;
                        cccl = (len - r1.Width) / 2;
                        cccr = len - cccl - r1.Width;

                        // Fails when the emoji is larger than len in either direction, since the
                        // padding would then be negative.
                        ErenLib.Util.Assert(ccrt >= 0 && ccrb >= 0 && cccl >= 0 && cccr >= 0);
                        ImageRegion region = new ImageRegion(r1.RowStart - ccrt, r1.RowEnd + ccrb, r1.ColumnStart - cccl, r1.ColumnEnd + cccr);
                        Bitmap clip = ImageHelper.ClipImage(r.Image, region, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                        // Replaces the analyzer's detected background colour with black in the
                        // clipped copy only.
                        if (turnBgBlack)
                        {
                            var aloneColor = System.Drawing.Color.FromArgb(0, 0, 0);
                            ImageHelper.ReplaceColor(clip, r.BackColor, aloneColor);
                        }
                        var fn = string.Format(@"{0}/{1}.bmp", dir, index++);
                        clip.Save(fn, System.Drawing.Imaging.ImageFormat.Bmp);
                        // Blue marks the column region with its top and bottom margins removed.
                        // Red marks the full column region. The annotated image is shown after all
                        // cells are done.
                        bd.DrawRegion(new ImageRegion(dc.ColRegion.RowStart + dc.TopMargin,
                            dc.ColRegion.RowEnd - dc.BottomMargin, dc.ColRegion.ColumnStart, dc.ColRegion.ColumnEnd), Color.Blue);
                        bd.DrawRegion(dc.ColRegion, Color.Red);
                    }
            });
            i = index;
            ImageHelper.ShowDebugImage(r.Image, null);
        }

        static void SaveEmojiRegions(ChatRegionAnalyzeResult r, ref int i, string dir)
        {
            int index = i;
            ImageHelper.DoWithDataHelper(r.Image, bd =>
            {
                foreach (var row in r.RowRegions)
                    foreach (var dc in row.DetailColumns)
                    {
                        // Unlike SplitEmojiSquare, this saves the tight region as it is, so the
                        // saved bitmaps differ in size.
                        Bitmap clip = ImageHelper.ClipImage(r.Image, dc.TightRegion.Region, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        var fn = string.Format(@"{0}/{1}.bmp", dir, index++);
                        clip.Save(fn, System.Drawing.Imaging.ImageFormat.Bmp);
                        bd.DrawRegion(new ImageRegion(dc.ColRegion.RowStart + dc.TopMargin,
                            dc.ColRegion.RowEnd - dc.BottomMargin, dc.ColRegion.ColumnStart, dc.ColRegion.ColumnEnd), Color.Blue);
                        bd.DrawRegion(dc.ColRegion, Color.Red);
                    }
            });
            i = index;
            ImageHelper.ShowDebugImage(r.Image, null);
        }
    }
}
