// Stand-in for the maker's ErenLib (not to be had): a buffered reader over a forward-only stream
// that reads or copies up to a byte pattern (the pattern itself is consumed).
using System.Collections.Generic;
using System.IO;

namespace ErenLib
{
    public class ReadUntilStream
    {
        private readonly Stream _inner;
        private readonly byte[] _buffer;
        private int _pos;
        private int _len;

        public ReadUntilStream(Stream inner, int bufferSize)
        {
            _inner = inner;
            _buffer = new byte[bufferSize];
        }

        /// <summary>Next byte, or -1 at the end of the stream.</summary>
        public int ReadByte()
        {
            if (_pos == _len)
            {
                _len = _inner.Read(_buffer, 0, _buffer.Length);
                _pos = 0;
                if (_len <= 0)
                {
                    _len = 0;
                    return -1;
                }
            }
            return _buffer[_pos++];
        }

        /// <summary>Reads up to and through the pattern (or to the end); the pattern is returned only
        /// with includePattern.</summary>
        public byte[] ReadUntil(byte[] pattern, bool includePattern)
        {
            using (var ms = new MemoryStream())
            {
                WriteUntil(pattern, ms, includePattern);
                return ms.ToArray();
            }
        }

        /// <summary>Copies to output up to and through the pattern (or to the end); the pattern is
        /// written only with includePattern.</summary>
        public void WriteUntil(byte[] pattern, Stream output, bool includePattern)
        {
            var window = new Queue<byte>(pattern.Length);
            int b;
            while ((b = ReadByte()) != -1)
            {
                window.Enqueue((byte)b);
                if (window.Count > pattern.Length) output.WriteByte(window.Dequeue());
                if (window.Count == pattern.Length && EndsWith(window, pattern))
                {
                    if (includePattern) output.Write(pattern, 0, pattern.Length);
                    return;
                }
            }
            foreach (var x in window) output.WriteByte(x);
        }

        public void SkipBytes(int n)
        {
            for (int i = 0; i < n && ReadByte() != -1; i++)
            {
            }
        }

        private static bool EndsWith(Queue<byte> window, byte[] pattern)
        {
            int i = 0;
            foreach (var x in window)
            {
                if (x != pattern[i++]) return false;
            }
            return true;
        }
    }
}
