/*
 * Runs OCR on bitmaps by handing them to a separate local HTTP server process and reading back its
 * text reply. GetOcrResult saves the bitmap as a BMP into an image folder under the server's root
 * folder, sends the file name to the server's process endpoint, and turns a reply with the OK
 * prefix into an OcrResult. Start kills any running copy, picks a free port, launches the server
 * with that port, and polls its test endpoint until IsServerOk turns true or time runs out. Static
 * state (_port, IsServerOk, _isBusy and the failure counter) ties these paths together, so
 * GetOcrResult returns nothing until a start or test has set IsServerOk. Enough consecutive
 * request failures raise an alert, retest the server and restart it.
 */
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Net;
using EaseTalk.AssistWindow;
using EaseTalk.Util2;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace EaseTalk.QnOcr.Image2
{
    static class Image2Helper
    {
        /// <summary>
        /// The catch block in GetOcrResult tells this case apart from other failures by comparing
        /// the exception message to this exact text.
        /// </summary>
        const string FileDisappearError = "bmp.save后，发现文件不存在";
        /// <summary>
        /// MinValue lets the first missing-file alert through at once; after that, alerts are
        /// spaced at least a minute apart.
        /// </summary>
        static DateTime _PreTipFileDisappearIfNeedTime = DateTime.MinValue;
        /// <summary>
        /// Set only when tipFileDisappearIfNeed shows an alert, so HideTipIfNeed never hides an
        /// alert raised elsewhere.
        /// </summary>
        static bool _isTiped = false;
        /// <summary>
        /// Returns null while Start is running, when the server is not marked ok, on an exception,
        /// or when every try fails. maxtry counts total attempts: 3 gives one call plus up to two
        /// retries, each a second apart, and 0 or less still makes one attempt.
        /// </summary>
        public static OcrResult GetOcrResult(System.Drawing.Bitmap bmp, int maxtry)
        {
            OcrResult r = null;
            // Skipping while _isBusy keeps requests away from a server that Start may be killing
            // and relaunching.
            if (_isBusy) return r;
            if (!IsServerOk) return r;
            try
            {
                var start = DateTime.Now;
                // A fresh random name on each call, including each retry, gives every attempt its
                // own file.
                var name = StringEx.xGenGuidB32Str();
                var file = Path.Combine(GetOcrImageFileDirectory(), name);
                bmp.Save(file, System.Drawing.Imaging.ImageFormat.Bmp);
                // A missing file jumps to the catch block, which may show the rate-limited
                // missing-file alert; the file is then not deleted.
                if (!File.Exists(file)) throw new Exception(FileDisappearError);

                //请求
                var url = $"http://localhost:{_port}/ocr/process?path={name}";
                bool ok;
                string ermsg;
                var rt = NetUtil.DownHtmlWithGet(url, Encoding.UTF8, out ok, out ermsg, 5000);
                //结果整理
                if (ok)
                {
                    // Any reply that arrives resets the consecutive failure count.
                    ContinuousErrorTime = 0;
                    if (rt.StartsWith(OkResultInit))
                    {
                        // The server marks line breaks with a token; for example
                        // "result=ab_EAT_NEWLINE_cd" becomes "ab", CRLF, "cd".
                        rt = rt.Substring(OkResultInit.Length);
                        const string newline = "_EAT_NEWLINE_";
                        rt = rt.Replace(newline, "\r\n");
                        // The reply carries only text, so confidence is a fixed 0.99 and there are
                        // no symbols.
                        r = new OcrResult()
                        {
                            MeanConfidence = 0.99,
                            Symbols = null,
                            Text = rt,
                            TimeElapseMs = start.xElapse().TotalMilliseconds,
                        };
                        // A successful read clears a missing-file alert if this class showed one.
                        HideTipIfNeed();
                    }
                    else
                    {
                        if (rt.StartsWith(ServerErrorInit))
                        {
                            ContinuousErrorTime++;
                            if (ContinuousErrorTime > 10)
                            {
                                ContinuousErrorTime = 0;
                                // The server's error text is logged with CRLF pairs turned into
                                // LF.
                                var cc = rt.Substring(ServerErrorInit.Length).Replace("\r\n", "\n");
                                Log.Error(cc, nameof(Image2Helper), "GetOcrResult", 68);
                                const string notifyMsg = "Ocr服务不响应";
                                WndAssist.ShowAlertForAllRobotTabC(notifyMsg);
                                Test();
                                if (!IsServerOk) Start();
                            }
                        }
                    }
                }
                else
                {
                    // Failed requests count up; the 11th in a row resets the counter, shows an
                    // alert, retests the server and restarts it if the test fails.
                    ContinuousErrorTime++;

                    if (ContinuousErrorTime > 10)
                    {
                        ContinuousErrorTime = 0;
                        Log.Error("Ocr服务不响应:" + ermsg, nameof(Image2Helper), "GetOcrResult", 68);
                        const string notifyMsg = "Ocr服务不响应";
                        WndAssist.ShowAlertForAllRobotTabC(notifyMsg);
                        Test();
                        if (!IsServerOk) Start();
                    }
                }

                // The image is deleted whatever the reply was, but only on this path; an exception
                // thrown earlier leaves it on disk.
                File.Delete(file);
                // Retries when the server reports the image missing or the request failed; the
                // recursive call saves the same bitmap again under a new name.
                if (rt.StartsWith("Image File Not Exist") || !ok)
                {
                    Log.Error("2.GetOcrResult返回：" + rt, nameof(Image2Helper), "GetOcrResult", 78);
                    maxtry--;
                    if (maxtry > 0)
                    {
                        System.Threading.Thread.Sleep(1000);
                        r = GetOcrResult(bmp, maxtry);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(Image2Helper), "GetOcrResult", 89);
                // Matched by message text against the exception thrown above.
                if (ex.Message == FileDisappearError)
                {
                    tipFileDisappearIfNeed();
                }
            }
            return r;
        }

        /// <summary>
        /// 文件丢失时提示用户，一分钟内最多提示一次
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void tipFileDisappearIfNeed()
        {
            // Limits the alert to at most once per minute; _isTiped marks it so a later successful
            // read can hide it.
            if (DateTimeEx.xIsTimeElapseMoreThanMinute(_PreTipFileDisappearIfNeedTime, 1))
            {
                _PreTipFileDisappearIfNeedTime = DateTime.Now;
                _isTiped = true;
                var bb = $"黄页微端文件丢失，可尝试关闭某绿软件";
                WndAssist.ShowAlertForAllRobotTabC(bb);
            }
        }

        /// <summary>
        /// 只有tip才hide，避免影响外界设定值
        /// </summary>
        static void HideTipIfNeed()
        {
            if (_isTiped)
            {
                _isTiped = false;
                WndAssist.HideAlertForAllRobotTabC();
            }
        }

        /// <summary>
        /// 测试Ocr服务是否在运行
        /// </summary>
        public static bool Test()
        {
            // Sends a synchronous request and updates IsServerOk before returning it.
            TestServer();
            return IsServerOk;
        }
        /// <summary>
        /// Written only by TestServer; GetOcrResult reads it as a gate before sending anything.
        /// </summary>
        public static bool IsServerOk { get; private set; }

        /// <summary>
        /// 启动Ocr服务
        /// </summary>
        public static void Start()
        {
            // The lock guards only the check and set of _isBusy: a second caller returns at once
            // instead of waiting, and finally clears the flag.
            lock (_synObj)
            {
                if (_isBusy) return;
                _isBusy = true;
            }
            try
            {
                // A server already marked ok is retested; if IsServerOk is false, Start goes
                // straight to launching.
                if(IsServerOk) Test();

                if (!IsServerOk)
                {
                    Log.Info("服务未启动，需启动服务");
                    // Up to three launch attempts, each killing any old server and picking a port
                    // afresh.
                    for (var i = 0; i < 3; i++)
                    {
                        StartOnce(i);
                        if (IsServerOk)
                        {
                            break;
                        }
                    }

                    // The image folder is recreated only after a successful start.
                    if (IsServerOk) ClearOcrImageFileDirectory();
                    Log.Info("1.启动服务" + (IsServerOk ? "成功" : "失败"));

                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(Image2Helper) + "-1", "GetOcrResult", 159);
            }
            finally
            {
                _isBusy = false;
            }
        }


        /// <summary>
        /// 关闭Ocr服务
        /// </summary>
        public static void Close()
        {
            KillOpenedServer();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static string GetServerExePath()
        {
            var path = Path.Combine(GetServerExePathRoot(), @"OcrImageServer2.exe");
            return path;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void CreateServer(int port)
        {
            // The Process object is not kept; KillOpenedServer finds the server by its executable
            // name and path instead.
            var p = new Process();
            p.StartInfo.FileName = GetServerExePath();
            p.StartInfo.Arguments = $"port={port}";
            p.StartInfo.UseShellExecute = false;
            // The console window stays hidden unless a file named "show" exists in the root
            // folder.
            p.StartInfo.CreateNoWindow = Hide_OcrImageServer_Window();

            #region read

            // Output is forwarded to the log only when a console.log file exists in the root;
            // stdout and stderr share one handler.
            var log_console = Logging_ocrimageserver_Mode();
            if (log_console)
            {
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.StandardOutputEncoding = Encoding.UTF8;
                p.StartInfo.StandardErrorEncoding = Encoding.UTF8;
                p.OutputDataReceived += P_OutputDataReceived;
                p.ErrorDataReceived += P_OutputDataReceived;
            }

            #endregion

            p.Start();

            // Asynchronous reads can only begin after Start has launched the process.
            if (log_console) p.BeginOutputReadLine();
            if (log_console) p.BeginErrorReadLine();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool Logging_ocrimageserver_Mode()
        {
            var file = Path.Combine(GetServerExePathRoot(), @"console.log");
            return File.Exists(file);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool Hide_OcrImageServer_Window()
        {
            var file = Path.Combine(GetServerExePathRoot(), @"show");
            var f = !File.Exists(file);
            return f;
        }

        /// <summary>
        /// 测试Ocr服务
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void TestServer()
        {
            // IsServerOk becomes true only when the reply body is exactly "OK"; any other reply
            // sets it false.
            var url = $@"http://localhost:{_port}/test/running";
            var r = NetUtil.DownHtmlWithGet(url, Encoding.UTF8, 5000);
            var ok = r == "OK";
            IsServerOk = ok;
        }

        /// <summary>
        /// 启动Ocr服务一次
        /// start=0,第一次启动
        /// other,第几次启动服务，延时1s起
        /// </summary>
        /// <param name="loop"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void StartOnce(int loop)
        {
            try
            {

                Log.Info("第" + loop + "次尝试启动服务");
                // Killing first leaves only the instance launched below running.
                KillOpenedServer();

                AssignPort();//没有成功的话，用了样本端口52172
                CreateServer(_port);

                // Polls once a second for up to 30 s.
                StartUpChecked(_port, 30 * 1000);
                if (IsServerOk)
                {
                    Log.Info($"启动成功，端口：{_port}");
                    // VcRedistInstaller.InstallVc runs only after a successful start.
                    VcRedistInstaller.InstallVc();
                }
                else
                {
                    Log.Info($"启动失败，1秒后重做，端口：{_port}");
                    // The wait grows with each attempt: 1 s after attempt 0, 2 s after attempt 1,
                    // 3 s after attempt 2.
                    Thread.Sleep((loop + 1) * 1000);
                }
            }
            catch (Exception ex)
            {
                Log.Info($"启动出错：" + ex.Message);
                Log.Exception(ex, nameof(Image2Helper) + "-2", "GetOcrResult", 267);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void AssignPort()
        {
            try
            {
                // The search starts at _defPort; on any exception the default port is used as is.
                _port = NetUtil.FindNextAvailableTCPPort(_defPort);
            }
            catch (Exception)
            {
                _port = _defPort;
                Log.Error("查找可用端口失败，使用默认端口", nameof(Image2Helper) + "-3", "GetOcrResult", 281);
            }
        }

        /// <summary>
        /// 关闭正打开的Ocr服务
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void KillOpenedServer()
        {
            try
            {
                var servername = GetServerExePath();
                // Matches by both executable name and full path.
                ProcessEx.KillProcess("OcrImageServer2.exe", servername);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(Image2Helper) + "-4", "GetOcrResult", 292);
            }
        }

        /// <summary>
        /// 清除png和bmp照片
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void ClearOcrImageFileDirectory()
        {
            try
            {
                var imagedir = GetOcrImageFileDirectory();
                DirectoryEx.CreateNew(imagedir, true);
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(Image2Helper) + "-5", "GetOcrResult", 301);
            }
        }

        /// <summary>
        /// 检查服务器是否已经启动完毕
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void StartUpChecked(int port, int timeoutMs)
        {
            var d = DateTime.Now;
            // The first test runs after one second of sleep, and the loop ends as soon as
            // IsServerOk turns true or the timeout passes; 30000 ms gives about 30 polls.
            while ((!IsServerOk) && (!DateTimeEx.xIsTimeElapseMoreThanMs(d, timeoutMs)))
            {
                Thread.Sleep(1000);
                TestServer();
            }
        }

        /// <summary>
        /// 用于接收来自服务器的标准输出说明
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void P_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Null or empty lines, such as the null sent when a stream closes, are skipped.
            if (!string.IsNullOrEmpty(e?.Data))
            {
                Log.WriteLine(e.Data);
            }
        }

        #region path 

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static string GetOcrImageFileDirectory()
        {
            // Computed once and cached for all later calls.
            if (_imagePath == null)
            {
                _imagePath = Path.Combine(GetServerExePathRoot(), @"ocrimage");
            }
            return _imagePath;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static string GetServerExePathRoot()
        {
            if (_root == null)
            {
                var cc = PathEx.StartUpPathOfExe;
                // In a Debug build folder the server sits beside the executable; otherwise it sits
                // one folder up.
                if (cc.EndsWith(@"\Debug"))
                {
                    _root = PathEx.StartUpPathOfExe;
                }
                else
                {
                    _root = PathEx.ParentOfExePath;
                }
            }
            return _root;
        }

        #endregion

        #region private

        const int _defPort = 52172;
        static int _port = _defPort;
        static object _synObj = new object();
        static bool _isBusy = false;
        static string _imagePath = null;//the path of ocrimage install directory
        static string _root = null;
        /// <summary>
        /// Prefix of a successful reply; the recognized text follows it.
        /// </summary>
        const string OkResultInit = "result=";
        /// <summary>
        /// Prefix of a reply that reports an error inside the server.
        /// </summary>
        const string ServerErrorInit = "exception=";
        /// <summary>
        /// Shared by both failure branches of GetOcrResult and reset by any reply that arrives.
        /// </summary>
        static int ContinuousErrorTime = 0;

        #endregion
    }
}
