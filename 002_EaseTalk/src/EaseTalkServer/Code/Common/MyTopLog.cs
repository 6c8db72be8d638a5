/*
 * Static logging facade over a single LogWriter, which is created on first use or by Initiate.
 * Error and Exception take the caller's member, file and line through caller-info attributes and
 * add them unless the text already names them. ErrorWithMaxCount keeps a per-call-site counter, so
 * a repeated error is written only a limited number of times. The other methods forward to the
 * writer.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using ErenLib;
using ErenLib.Extensions;
using Newtonsoft.Json;

namespace EaseTalkServer.Code.Common
{
    public static class MyTopLog
    {
        private static LogWriter _writer;
        /// <summary>
        /// Maps caller name plus line plus file path to the number of times that call site has
        /// logged.
        /// </summary>
        private static ConcurrentDictionary<string, int> _errorWithMaxCountDict = new ConcurrentDictionary<string, int>();

        private static LogWriter Writer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Creates the writer with default arguments the first time any logging call needs
                // it.
                if (_writer == null) Initiate();
                return _writer;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteEnvironmentString(string text)
        {
            // This reads the field rather than Writer, so it does not trigger lazy creation and
            // the writer must already exist.
            _writer.WriteEnvironmentString(text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initiate(string fileName = "", bool append = false, int maxSize = 0)
        {
            if (_writer != null)
            {
                _writer.Close("");
            }
            if (string.IsNullOrEmpty(fileName)) fileName = "";
            if (!fileName.ToLower().EndsWith("")) fileName += "";
            if (!fileName.Contains(""))
            {
                fileName = PathEx.StartUpPathOfExe + fileName;
            }
            _writer = new LogWriter(fileName, append, maxSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Assert(string text)
        {
            Writer.Assert(text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Clear()
        {
            Writer.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Error(string msg, object o, [CallerMemberName] string caller = "", [CallerFilePath] string path = "", [CallerLineNumber] int line = 0)
        {
            // The object is appended as JSON on its own line before the caller details are added.
            msg = msg + Environment.NewLine + "" + JsonConvert.SerializeObject(o);
            Writer.Error(GetDesc(msg, caller, path, line));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Error(string msg, [CallerMemberName] string caller = "", [CallerFilePath] string path = "", [CallerLineNumber] int line = 0)
        {
            Writer.Error(GetDesc(msg, caller, path, line));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ErrorWithMaxCount(string msg, int maxCount = 5, [CallerMemberName] string caller = "", [CallerFilePath] string path = "", [CallerLineNumber] int line = 0)
        {
            string key = caller + line + path;
            // maxCount + 1 is passed so that exactly maxCount messages get through: with the
            // default 5 the limit is 6, calls 1 to 5 are written and the sixth and later calls are
            // dropped.
            if (CanWriteError(key, maxCount + 1))
            {
                Writer.Error(GetDesc(msg, caller, path, line));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CanWriteError(string key, int maxCount)
        {
            // GetOrAdd starts a new key at 0. The stored count stops rising at maxCount - 1, so
            // later calls keep computing the same count and stay refused; a maxCount of 1 or less
            // refuses every call.
            int count = _errorWithMaxCountDict.GetOrAdd(key, 0);
            count++;
            if (count < maxCount)
            {
                _errorWithMaxCountDict[key] = count;
            }
            return count < maxCount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetDesc(string msg, string caller, string path, int line)
        {
            // The file path is trimmed with GetRightSectionOfPath before comparing, so the check
            // and the output use the shortened form.
            path = PathEx.GetRightSectionOfPath(path, false, 2);
            // A message that already contains both the caller name and the path is left as is, so
            // source details are not added twice.
            bool hasSource = msg.Contains(caller) && msg.Contains(path);
            if (!hasSource) msg = string.Format("", msg.Trim(), caller, path, line);
            return msg;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetDesc(Exception e, string caller, string path, int line)
        {
            path = PathEx.GetRightSectionOfPath(path, false, 2);
            string desc = e.ToString();
            bool hasSource = desc.Contains(caller) && desc.Contains(path);
            // This uses the exception's full ToString text and also passes its stack trace to the
            // format.
            if (!hasSource) desc = string.Format("", desc.Trim(), caller, path, line, e.StackTrace);
            return desc;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Exception(Exception e, [CallerMemberName] string caller = "", [CallerFilePath] string path = "", [CallerLineNumber] int line = 0)
        {
            Writer.Exception(GetDesc(e, caller, path, line));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Info(string text)
        {
            Writer.Info(text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Show()
        {
            Writer.Show();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TimeElapse(string text, DateTime start)
        {
            Writer.TimeElapse(text, start);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteLine(string format, params object[] args)
        {
            try
            {
                // A format string that does not match its arguments throws FormatException here;
                // it is logged through Exception instead of reaching the caller.
                string text = string.Format(format, args);
                Writer.WriteLine(text);
            }
            catch (Exception e)
            {
                Exception(e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StackTrace()
        {
            Writer.StackTrace();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Close(string reason = "")
        {
            Writer.Close(reason);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CopyTo(string fn)
        {
            // Null means success; on an exception the message is returned and the target name is
            // logged.
            string err = null;
            try
            {
                Writer.CopyTo(fn);
                // A file that is missing after the copy is only logged, and the method still
                // returns null.
                if (!File.Exists(fn))
                {
                    Log.Error("" + fn);
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
                Log.Info("" + fn);
                err = e.Message;
            }
            return err;
        }
    }
}
