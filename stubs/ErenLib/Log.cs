// Stand-in for the maker's ErenLib (not to be had): the application log, a text file that is
// cut back when it grows past its size limit.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ErenLib
{
    public static partial class Log
    {
        private static readonly object _lock = new object();
        private static string _path;
        private static int _maxBytes = 8 << 20;
        private static readonly ConcurrentDictionary<string, int> _counts = new ConcurrentDictionary<string, int>();

        public static string FileName => _path;

        public static void Initiate(string path, bool append, int maxBytes, bool writeHead)
        {
            lock (_lock)
            {
                _path = Path.GetFullPath(path);
                _maxBytes = maxBytes;
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                if (!append && File.Exists(_path) && new FileInfo(_path).Length > maxBytes) File.Delete(_path);
            }
            if (writeHead) Write("START", "---- " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ----");
        }

        public static void Info(string msg, params object[] tags) => Write("INFO", msg, tags);

        public static void Normal(string msg, params object[] tags) => Write("NORMAL", msg, tags);

        public static void WriteLine(object msg) => Write("LINE", msg?.ToString());

        public static void Error(string msg, params object[] tags) => Write("ERROR", msg, tags);

        /// <summary>Writes the error only the first maxCount times that this message is seen.</summary>
        public static void ErrorWithMaxCount(string msg, int maxCount, params object[] tags)
        {
            if (_counts.AddOrUpdate(msg ?? "", 1, (k, n) => n + 1) <= maxCount) Error(msg, tags);
        }

        public static void Exception(Exception ex, params object[] tags) => Write("EXCEPTION", ex?.ToString(), tags);

        public static void Exception(Exception ex, string message, params object[] tags) => Write("EXCEPTION", message + Environment.NewLine + ex, tags);

        public static void StackTrace() => Write("STACK", new StackTrace(1, true).ToString());

        public static void WriteEnvironmentString(string info) => Write("ENV", info);

        public static void Close(string from) => Write("CLOSE", from);

        public static void Clear()
        {
            lock (_lock) if (_path != null) File.WriteAllText(_path, "");
        }

        /// <summary>Copies the log to a file; gives "" when done, else the error text.</summary>
        public static string CopyTo(string path)
        {
            try
            {
                lock (_lock)
                {
                    if (_path != null && File.Exists(_path)) File.Copy(_path, path, true);
                    else File.WriteAllText(path, "");
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>Opens the log file in the system's viewer.</summary>
        public static void Show()
        {
            if (_path != null) Process.Start(_path);
        }

        private static void Write(string level, string msg, params object[] tags)
        {
            var line = new StringBuilder().Append(DateTime.Now.ToString("MM-dd HH:mm:ss.fff")).Append(' ').Append(level).Append(' ');
            if (tags != null && tags.Length > 0) line.Append('[').Append(string.Join(",", tags)).Append("] ");
            line.Append(msg);
            Trace.WriteLine(line.ToString());
            lock (_lock)
            {
                if (_path == null) return;
                try
                {
                    if (File.Exists(_path) && new FileInfo(_path).Length > _maxBytes) File.WriteAllText(_path, "");
                    File.AppendAllText(_path, line.Append(Environment.NewLine).ToString());
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
