// Stand-in for the maker's ErenLib (not to be had): a log written to its own text file, cut back
// when it grows past its size limit (0: no limit).
using System;
using System.Diagnostics;
using System.IO;

namespace ErenLib
{
    public class LogWriter
    {
        private readonly object _lock = new object();
        private readonly string _fileName;
        private readonly int _maxSize;

        public LogWriter(string fileName, bool append, int maxSize)
        {
            _fileName = Path.GetFullPath(fileName);
            _maxSize = maxSize;
            var dir = Path.GetDirectoryName(_fileName);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            if (!append && File.Exists(_fileName)) File.WriteAllText(_fileName, "");
        }

        public void WriteEnvironmentString(string text) => Write("ENV", text);

        public void Assert(string text) => Write("ASSERT", text);

        public void Error(string text) => Write("ERROR", text);

        public void Exception(string text) => Write("EXCEPTION", text);

        public void Info(string text) => Write("INFO", text);

        public void WriteLine(string text) => Write("LINE", text);

        public void TimeElapse(string text, DateTime start) => Write("TIME", text + " " + (DateTime.Now - start).TotalMilliseconds + "ms");

        public void StackTrace() => Write("STACK", new StackTrace(1, true).ToString());

        public void Close(string reason) => Write("CLOSE", reason);

        public void Clear()
        {
            lock (_lock) File.WriteAllText(_fileName, "");
        }

        public void Show()
        {
            Process.Start(_fileName);
        }

        public void CopyTo(string fileName)
        {
            lock (_lock)
            {
                if (File.Exists(_fileName)) File.Copy(_fileName, fileName, true);
                else File.WriteAllText(fileName, "");
            }
        }

        private void Write(string level, string text)
        {
            var line = DateTime.Now.ToString("MM-dd HH:mm:ss.fff") + " " + level + " " + text + Environment.NewLine;
            lock (_lock)
            {
                try
                {
                    if (_maxSize > 0 && File.Exists(_fileName) && new FileInfo(_fileName).Length > _maxSize) File.WriteAllText(_fileName, "");
                    File.AppendAllText(_fileName, line);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
