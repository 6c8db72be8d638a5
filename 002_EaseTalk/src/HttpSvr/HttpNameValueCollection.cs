/*
 * Parses an HttpListener request into form and query values and uploaded files, keeping upload
 * bodies in temporary files on disk. The constructor parses the body first and then appends the
 * URL query string. This order matters because a urlencoded body replaces Query, which would drop
 * URL pairs added earlier. Multipart bodies go through MultiPartReader. It first consumes the
 * boundary line, then reads each part's headers line by line and its content up to the next
 * CRLF-plus-boundary delimiter. Temp files are recorded in cachedFilenames and Dispose deletes
 * that list, so File objects point at readable data only until disposal.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using ErenLib;
using ErenLib.Extensions;

namespace EaseTalk.HttpSvr
{
    /// <summary>
    /// One instance is built per request context; dispose it only after handlers are done with
    /// Files, because that removes the cached upload files.
    /// </summary>
    public class HttpNameValueCollection : IDisposable
    {
        /// <summary>
        /// Relative folder under which temp upload files are created. It is shared by all
        /// instances, and ClearTmpDirectory can change it before first use.
        /// </summary>
        private static string tmpFilePath;

        /// <summary>
        /// Runs once per process before the first instance, so the temp folder is emptied at
        /// startup rather than per request.
        /// </summary>
        static HttpNameValueCollection()
        {
            tmpFilePath = "dralelio\\temp\\convertla";

            ClearTmpDirectory();
        }

        /// <summary>
        /// Tries at most three times to delete the temp folder. After each failure a random integer
        /// is appended to the folder name, so after two failures the name carries two suffixes. If
        /// all three attempts fail, the method returns quietly with the last changed name, and
        /// later temp files go there.
        /// </summary>
        private static void ClearTmpDirectory()
        {
            int count = 0;

            while (count < 3)
            {
                try
                {
                    PathEx.GetSubDirOfData(tmpFilePath).DeleteC(true);
                    return;
                }
                catch (Exception)
                {
                    // The failed name is not retried; the next pass tries to delete the suffixed
                    // folder instead.
                    tmpFilePath = tmpFilePath + RandomEx.Rand.Next();
                }
                count++;
            }
        }

        /// <summary>
        /// Describes one uploaded file part: the form field name, the name the client sent, its
        /// declared content type and the temp file holding the bytes.
        /// </summary>
        public class File
        {
            public string CachedFileName { get; private set; }
            public string ContentType { get; private set; }
            public string ClientFileName { get; private set; }
            /// <summary>
            /// Read lazily from the cached file on first access and then kept. It stays -1 when no
            /// cached file name is set.
            /// </summary>
            public long ContentLength
            {
                get
                {
                    if (_contentLength == -1 && !string.IsNullOrEmpty(CachedFileName))
                    {
                        var fileInfo = new FileInfo(CachedFileName);
                        _contentLength = fileInfo.Length;
                    }
                    return _contentLength;
                }
            }
            public string InputName { get; private set; }

            public File(string inputName, string clientFileName, string contentType, string cachedFileName)
            {
                // -1 marks the length as not yet measured, so ContentLength reads the file size on
                // first use.
                _contentLength = -1;
                CachedFileName = cachedFileName;
                ContentType = contentType;
                ClientFileName = clientFileName;
                InputName = (inputName);
            }

            private long _contentLength;

            /// <summary>
            /// Hands fn and the cached temp file path to FileEx.SaveToFile. With no argument it
            /// uses the client's name stripped of directories by Path.GetFileName, so "docs/a.txt"
            /// becomes "a.txt". Call it before Dispose removes the cache.
            /// </summary>
            public void Save(string fn = null)
            {
                if (fn == null)
                    fn = Path.GetFileName(ClientFileName);

                FileEx.SaveToFile(fn, CachedFileName);
            }
        }

        #region method


        /// <summary>
        /// Builds a new collection in which each "\n" becomes "\r\n". Each key's combined value
        /// string is copied, so a key with several values ends up with one comma-joined value.
        /// </summary>
        private NameValueCollection NormalizeLineBreaks(NameValueCollection source)
        {
            var result = new NameValueCollection();
            foreach (string key in source.Keys)
            {
                result[key] = NormalizeLineBreaks(source[key]);
            }

            return result;
        }
        private string NormalizeLineBreaks(string source)
        {
            var result = source.Replace("\n", "\r\n");
            return result;
        }




        //---------------------------------------------------------------------public---------------------------------------------------------------------
        #region public


        public NameValueCollection Query
        {
            // Created on first access, so callers never see null. The setter can replace it
            // wholesale, as the urlencoded body branch does.
            get => query ?? (query = new NameValueCollection());
            set => query = value;
        }
        /// <summary>
        /// Keyed by the lowercased form field name; created lazily like Query.
        /// </summary>
        public Dictionary<string, File> Files
        {
            get => _files ?? (_files = new Dictionary<string, File>());
            set => _files = value;
        }
        private NameValueCollection query;
        private Dictionary<string, File> _files;


        /// <summary>
        /// Temp files created while parsing are added here so Dispose can delete them. The list is
        /// passed by ref to the readers, which keep and append to this same list.
        /// </summary>
        public List<string> cachedFilenames = new List<string>();

        /// <summary>
        /// The request whose body is parsed; parsing happens only in the constructor.
        /// </summary>
        private readonly HttpListenerContext _ctx;

        /// <summary>
        /// Streams a multipart body through ReadUntilStream. The constructor reads the opening
        /// boundary line, and callers then alternate GetLine for part headers with WriteFileToTmp
        /// or ReadConetnt for part content.
        /// </summary>
        class MultiPartReader
        {
            ReadUntilStream stream;
            List<string> cachedFilenames;
            byte[] dilimeterArr;
            long contentLength;

            /// <summary>
            /// The list is kept by reference, so files added here show up in the owner's
            /// cachedFilenames.
            /// </summary>
            public MultiPartReader(HttpListenerRequest request, ref List<string> cachedFilenames)
            {
                stream = new ReadUntilStream(request.InputStream, 4096);
                contentLength = request.ContentLength64;
                this.cachedFilenames = cachedFilenames;

                dilimeterArr = GetBoundaryBytes();
            }

            /// <summary>
            /// Reads the first body line without its CRLF and prefixes CRLF, building the delimiter
            /// that ends every part's content. A body starting "--abc\r\n" yields "\r\n--abc". Only
            /// the constructor calls this; a second call would consume another line.
            /// </summary>
            public byte[] GetBoundaryBytes()
            {
                byte[] finalDilimeter = ReadInputSegment("\r\n", false);
                byte[] realDilimeter = MyHttpServer.Settings.DefaultEncoding.GetBytes("\r\n");
                List<byte> dilimeter = new List<byte>(realDilimeter.Length * 2 + finalDilimeter.Length);
                dilimeter.AddRange(realDilimeter);
                dilimeter.AddRange(finalDilimeter);
                return dilimeter.ToArray();
            }

            private byte[] ReadInputSegment(string DilimeterStr, bool includeDilimeter = true)
            {
                byte[] DilimeterArray = MyHttpServer.Settings.DefaultEncoding.GetBytes(DilimeterStr);
                return stream.ReadUntil(DilimeterArray, includeDilimeter);
            }
            /// <summary>
            /// Returns the next line with its CRLF still attached. A blank header separator
            /// therefore comes back as "\r\n", and only an empty read counts as end of input.
            /// </summary>
            internal string GetLine()
            {
                byte[] lineBytes = ReadInputSegment("\r\n", true);
                return MyHttpServer.Settings.DefaultEncoding.GetString(lineBytes);
            }

            /// <summary>
            /// Streams the current part's content into a new temp file up to, but not including,
            /// the delimiter. FileMode.CreateNew throws if that name already exists.
            /// </summary>
            internal string WriteFileToTmp()
            {
                string tmpFileName = PathEx.GetTmpFileName(tmpFilePath);
                using (FileStream writer = new FileStream(tmpFileName, FileMode.CreateNew))
                {
                    stream.WriteUntil(dilimeterArr, writer, false);
                }

                //skip "\r\n".
                stream.SkipBytes(2);

                // The name is recorded only after writing finishes; if writing throws, the file is
                // not in the list.
                cachedFilenames.Add(tmpFileName);
                return tmpFileName;
            }
            /// <summary>
            /// Reads a plain field's value up to the delimiter, then drops the two bytes after it.
            /// These are CRLF when another part follows, or "--" after the final boundary, which
            /// leaves the stream at the next header line.
            /// </summary>
            internal string ReadConetnt()
            {
                byte[] lineBytes = stream.ReadUntil(dilimeterArr, false);
                //skip "\r\n".
                stream.SkipBytes(2);
                return MyHttpServer.Settings.DefaultEncoding.GetString(lineBytes);
            }
        }
        /// <summary>
        /// One multipart part as Parser sees it: its first header line and its content, held either
        /// in memory or in a temp file.
        /// </summary>
        private class InputSection
        {
            public string Headder;
            public byte[] Content;

            public bool IsContentCatchInFile = false;

            string _catchFilename;
            /// <summary>
            /// A non-empty name turns IsContentCatchInFile on and null or "" turns it off, so the
            /// flag always follows this property.
            /// </summary>
            public string CacheFilename
            {
                get
                {
                    return _catchFilename;
                }
                set
                {
                    IsContentCatchInFile = !string.IsNullOrEmpty(value);
                    _catchFilename = value;
                }
            }

            /// <summary>
            /// Calls ParseSegment until it returns null. Any exception is logged and the parts read
            /// so far are still returned, so a broken body gives a partial list instead of an
            /// error.
            /// </summary>
            internal static List<InputSection> Parse(HttpListenerRequest request, ref List<string> cachedFilenames)
            {
                var sections = new List<InputSection>();

                try
                {
                    Parser parser = new Parser(request, ref cachedFilenames);
                    byte[] previousSegment = new byte[] { };
                    while (true)
                    {
                        var section = parser.ParseSegment(ref previousSegment);
                        if (section != null)
                            sections.Add(section);
                        else
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                return sections;
            }

            /// <summary>
            /// A file-backed part returns its existing cache name. An in-memory part is written to
            /// a new temp file, recorded for deletion and switched to file-backed, so a second call
            /// returns the same name.
            /// </summary>
            internal string SavedToTmpFile(ref List<string> cachedFilenames)
            {
                string tmpFileName = "";

                if (IsContentCatchInFile)
                {
                    tmpFileName = CacheFilename;
                }
                else
                {
                    tmpFileName = PathEx.GetTmpFileName(tmpFilePath);
                    FileEx.SaveToFile(tmpFileName, this.Content);
                    CacheFilename = tmpFileName;
                    cachedFilenames.Add(tmpFileName);
                }

                return tmpFileName;
            }

            /// <summary>
            /// Decodes the content with the server's default encoding, either from the cache file
            /// via FileEx.TryReadFile or from the byte array.
            /// </summary>
            internal string ReadContentToString()
            {
                string str = "";

                if (IsContentCatchInFile)
                {
                    str = FileEx.TryReadFile(CacheFilename, MyHttpServer.Settings.DefaultEncoding);
                }
                else
                {
                    str = MyHttpServer.Settings.DefaultEncoding.GetString(this.Content);
                }

                return str;
            }

            /// <summary>
            /// Byte-at-a-time multipart reader over the raw request stream; like MultiPartReader,
            /// its constructor consumes the boundary line.
            /// </summary>
            class Parser
            {
                Stream stream;
                List<string> cachedFilenames;
                byte[] dilimeterArr;
                long contentLength;
                /// <summary>
                /// 1024 * 1024 * 10 = 10,485,760 bytes. The test uses the whole request length, so
                /// in a larger request every part is spooled to a file, even a small text field.
                /// </summary>
                const int UseFileCatchIfStreamLengthLargerThan = 1024 * 1024 * 10;

                public Parser(HttpListenerRequest request, ref List<string> cachedFilenames)
                {
                    stream = request.InputStream;
                    contentLength = request.ContentLength64;
                    this.cachedFilenames = cachedFilenames;

                    dilimeterArr = GetBoundaryBytes();
                }

                /// <summary>
                /// Returns null at end of input, on a blank header line or on any exception, and
                /// the caller stops there. After the content, two bytes are dropped for the same
                /// reason as in ReadConetnt: CRLF or the closing "--".
                /// </summary>
                public InputSection ParseSegment(ref byte[] previousSegment)
                {
                    InputSection section = new InputSection();
                    try
                    {
                        //read section headder.
                        section.Headder = ReadLine();
                        if (section.Headder == null || section.Headder.Trim() == "") return null;

                        if (contentLength > UseFileCatchIfStreamLengthLargerThan)
                        {
                            section.CacheFilename = ReadInputSectionContentToFile(dilimeterArr);
                            cachedFilenames.Add(section.CacheFilename);
                        }
                        else
                        {
                            section.Content = ReadInputSectionContentToMemery(dilimeterArr);
                        }

                        //skip "\r\n".
                        for (int i = 0; i < 2; i++)
                        {
                            stream.ReadByte();
                        }
                    }
                    catch (Exception)
                    {
                        section = null;
                    }
                    return section;
                }

                /// <summary>
                /// Collects content up to the delimiter in memory; used when the request is at most
                /// 10 MiB.
                /// </summary>
                private byte[] ReadInputSectionContentToMemery(byte[] delimiter)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        this.ReadUntilString(stream, ms, delimiter);
                        return ms.ToArray();
                    }
                }

                /// <summary>
                /// Same as the memory variant but writes to a new temp file; the caller records the
                /// name for deletion.
                /// </summary>
                private string ReadInputSectionContentToFile(byte[] delimiter)
                {
                    string tmpFileName = PathEx.GetTmpFileName(HttpNameValueCollection.tmpFilePath);
                    using (FileStream fs = new FileStream(tmpFileName, FileMode.CreateNew))
                    {
                        this.ReadUntilString(stream, fs, delimiter);
                    }

                    return tmpFileName;
                }

                private string ReadLine()
                {
                    byte[] lineBytes = ReadInputSectionSegment("\r\n");
                    return MyHttpServer.Settings.DefaultEncoding.GetString(lineBytes);
                }

                /// <summary>
                /// Builds the CRLF-plus-boundary delimiter from the first line, which the segment
                /// reader already returns without its CRLF. A first line "--xyz" gives "\r\n--xyz".
                /// </summary>
                public byte[] GetBoundaryBytes()
                {
                    byte[] finalDilimeter = ReadInputSectionSegment("\r\n");
                    byte[] realDilimeter = MyHttpServer.Settings.DefaultEncoding.GetBytes("\r\n");
                    List<byte> dilimeter = new List<byte>(realDilimeter.Length + finalDilimeter.Length);
                    dilimeter.AddRange(realDilimeter);
                    dilimeter.AddRange(finalDilimeter);
                    return dilimeter.ToArray();
                }

                /// <summary>
                /// Encodes the delimiter text with the default encoding and delegates to the byte
                /// overload, asking it to strip the delimiter.
                /// </summary>
                private byte[] ReadInputSectionSegment(string DilimeterStr, bool includeDilimeter = false)
                {
                    byte[] DilimeterArray = MyHttpServer.Settings.DefaultEncoding.GetBytes(DilimeterStr);
                    return ReadInputSectionSegment(DilimeterArray, false);
                }

                /// <summary>
                /// Appends bytes until the tail equals the delimiter or the stream ends. When the
                /// list is at least as long as the delimiter, its last delimiter-length bytes are
                /// removed, so "ab\r\n" read with CRLF returns "ab". A result shorter than the
                /// delimiter is returned whole.
                /// </summary>
                private byte[] ReadInputSectionSegment(byte[] DilimeterArray, bool includeDilimeter = false)
                {
                    List<byte> lineContainDilimeter = new List<byte>();
                    while (true)
                    {
                        int tmp = stream.ReadByte();

                        if (tmp == -1) break;

                        lineContainDilimeter.Add((byte)tmp);
                        if (HasSpecificBytesWithOffset(lineContainDilimeter, DilimeterArray))
                        {
                            break;
                        }
                    }

                    if (!includeDilimeter)
                        if (!(lineContainDilimeter.Count < DilimeterArray.Length))
                            lineContainDilimeter.RemoveRange(lineContainDilimeter.Count - DilimeterArray.Length, DilimeterArray.Length);

                    return lineContainDilimeter.ToArray();
                }

                /// <summary>
                /// True only when the last specificBytes.Length entries match. For [a,b,\r,\n] and
                /// CRLF the offset is 2, and both compared bytes match.
                /// </summary>
                private bool HasSpecificBytesWithOffset(List<byte> lineContainDilimeter, byte[] specificBytes)
                {
                    bool eq = true;
                    if (!(lineContainDilimeter.Count < specificBytes.Length))
                    {
                        int offset = lineContainDilimeter.Count - specificBytes.Length;
                        for (int i = 0; i < specificBytes.Length; i++)
                        {
                            if (lineContainDilimeter[offset + i] != specificBytes[i])
                            {
                                eq = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        eq = false;
                    }
                    return eq;
                }

                /// <summary>
                /// Uses a queue as a sliding window no longer than the delimiter, writing older
                /// bytes out as new ones arrive. With an 8-byte delimiter, the last 8 bytes are
                /// held back until they match or are pushed out. A match ends the read and discards
                /// the window unless includingSpecificBytes is set. At end of stream the window is
                /// flushed, so no input is lost.
                /// </summary>
                private void ReadUntilString(Stream InputStream, Stream OutputStream, byte[] specificBytes, bool includingSpecificBytes = false)
                {
                    Queue<byte> byteQueue = new Queue<byte>();
                    while (true)
                    {
                        int tmp = InputStream.ReadByte();

                        if (tmp == -1)
                        {
                            while (byteQueue.Count > 0)
                                OutputStream.WriteByte(byteQueue.Dequeue());
                            break;
                        }

                        byteQueue.Enqueue((byte)tmp);
                        while (byteQueue.Count > specificBytes.Length)
                        {
                            OutputStream.WriteByte(byteQueue.Dequeue());
                        }

                        if (HasSpecificBytes(byteQueue, specificBytes))
                        {
                            if (includingSpecificBytes)
                                while (byteQueue.Count > 0)
                                    OutputStream.WriteByte(byteQueue.Dequeue());

                            break;
                        }
                    }
                }

                /// <summary>
                /// Compares queue entries oldest first. The caller trims the queue to at most the
                /// delimiter length, so a full queue is compared end to end.
                /// </summary>
                private bool HasSpecificBytes(Queue<byte> byteArr, byte[] specificBytes)
                {
                    if (byteArr.Count < specificBytes.Length) return false;
                    bool eq = true;
                    int count = 0;
                    foreach (var a in byteArr)
                    {
                        if (a != specificBytes[count])
                        {
                            eq = false;
                            break;
                        }

                        count++;
                    }
                    return eq;
                }
            }


        }




        /// <summary>
        /// Passes every recorded temp file to FileEx.TryDelete; File.CachedFileName paths are not
        /// usable after this.
        /// </summary>
        public void Dispose()
        {
            FileEx.TryDelete(cachedFilenames);
        }

        /// <summary>
        /// The body must be parsed first, because the urlencoded branch assigns a new Query.
        /// Query.Add then appends the URL pairs to whatever the body produced.
        /// </summary>
        public HttpNameValueCollection(ref HttpListenerContext ctx)
        {
            _ctx = ctx;
            ParseMultipartFormData();
            Query.Add(ctx.Request.Url.ParseQuery());
        }

        /// <summary>
        /// Only POST requests with a Content-Type are read. Multipart bodies go to ParseRawV3. Any
        /// other type is read whole, decoded with the default encoding and parsed as name=value
        /// pairs, replacing Query.
        /// </summary>
        void ParseMultipartFormData()
        {
            if (_ctx.Request.HttpMethod == "POST")
            {
                if (_ctx.Request.ContentType != null)
                {
                    if (_ctx.Request.ContentType.StartsWith("multipart/form-data"))
                    {
                        ParseRawV3();
                    }
                    else
                    {
                        var inputStream = ReadFully(_ctx.Request.InputStream);
                        string inputAsString = MyHttpServer.Settings.DefaultEncoding.GetString(inputStream);
                        Query = inputAsString.ParseQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Loops over header lines until GetLine returns an empty string. Lines without
        /// "Content-Disposition:" are skipped, such as the CRLF left after the closing boundary.
        /// </summary>
        private void ParseRawV3()
        {
            MultiPartReader multiPartReader = new MultiPartReader(_ctx.Request, ref cachedFilenames);

            while (true)
            {
                var curLine = multiPartReader.GetLine();
                if (string.IsNullOrEmpty(curLine))
                {
                    break;
                }

                if (curLine.Contains("Content-Disposition:"))
                {
                    // Regex.Match returns the leftmost match, so when name= comes before filename=
                    // this yields the field name. For name="Photo"; filename="a.png" it gives
                    // "Photo", stored as "photo".
                    Match matchInputName = new Regex("(?<=name=\").+?(?=\")").Match(curLine);

                    if (matchInputName.Success)
                    {
                        string keyName = matchInputName.Value.Trim().ToLower();

                        Match matchFilename = new Regex("(?<=filename=\").+?(?=\")").Match(curLine);
                        string contentCatchInFileName = null;
                        if (matchFilename.Success)
                            contentCatchInFileName = matchFilename.Value.Trim();

                        // The line after Content-Disposition decides the part type. A Content-Type
                        // header means a file; otherwise it was the blank separator and the
                        // content follows directly.
                        string nextLine = multiPartReader.GetLine();
                        Match matchFileContentType = new Regex("(?<=Content-Type: ).+").Match(nextLine);
                        if (matchFileContentType.Success)
                        {

                            string fileContentType = matchFileContentType.Value.Trim();

                            //skip the blank line that ends the part headers.
                            multiPartReader.GetLine();

                            //input was a file

                            //read and save to tmp file
                            string tmpFileName = multiPartReader.WriteFileToTmp();

                            // Indexer assignment, so a repeated field name keeps only the last
                            // file.
                            Files[keyName] =
                                new File
                                 (keyName,
                                contentCatchInFileName,
                                fileContentType,
                                tmpFileName);

                        }
                        else
                        {
                            //input was a regular string
                            string str = multiPartReader.ReadConetnt();
                            // Values are HTML-entity decoded, so "a&amp;b" becomes "a&b".
                            str = WebUtility.HtmlDecode(str);
                            // Add keeps repeated names as multiple values, which the
                            // NameValueCollection indexer returns comma-joined.
                            Query.Add(keyName, str);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Alternative parse built on InputSection, where each section's first header line supplies
        /// the field name and decides whether it is a file.
        /// </summary>
        void ParseRawV2()
        {
            var sections = InputSection.Parse(_ctx.Request, ref cachedFilenames);

            foreach (var section in sections)
            {
                string headder = section.Headder;
                if (headder.Contains("Content-Disposition:"))
                {
                    Match matchInputName = new Regex("(?<=name=\").+?(?=\")").Match(headder);

                    if (matchInputName.Success)
                    {
                        string keyName = matchInputName.Value.Trim().ToLower();

                        Match matchFilename = new Regex("(?<=name=\").+?(?=\")").Match(headder);
                        string contentCatchInFileName = null;
                        if (matchFilename.Success)
                            contentCatchInFileName = matchFilename.Value.Trim();

                        Match matchFileContentType = new Regex("(?<=Content-Type: ).+").Match(headder);
                        if (matchFileContentType.Success)
                        {
                            string fileContentType = matchFileContentType.Value.Trim();

                            //input was a file

                            //read and save to tmp file
                            string tmpFileName = "";
                            // In-memory content is written out first, so every File points at a
                            // temp file.
                            if (!section.IsContentCatchInFile)
                            {
                                tmpFileName = section.SavedToTmpFile(ref cachedFilenames);
                            }
                            else
                            {
                                tmpFileName = section.CacheFilename;
                            }

                            // Dictionary.Add throws on a repeated field name, unlike the indexer
                            // assignment in ParseRawV3.
                            Files.Add(keyName,
                                new File
                                 (keyName,
                                contentCatchInFileName,
                                fileContentType,
                                tmpFileName));

                        }
                        else
                        {
                            //input was a regular string
                            string str = section.ReadContentToString();
                            str = WebUtility.HtmlDecode(str);
                            Query.Add(keyName, str);

                        }
                    }
                }
            }
        }

        

        // Reads entire input stream into a byte array
        private static byte[] ReadFully(Stream input)
        {
            // Reads in 32 KB chunks until Read returns 0, so the whole body ends up in memory.
            byte[] buffer = new byte[32768]; //32K
            using (MemoryStream ms = new MemoryStream())
            {
                while (true)
                {
                    int read = input.Read(buffer, 0, buffer.Length);
                    if (read > 0)
                        ms.Write(buffer, 0, read);
                    else
                        return ms.ToArray();
                }
            }
        }
        #endregion

        #endregion


        #region tools
        /// <summary>
        /// Scans source from startIndex for pattern and returns the index where a match was found,
        /// or -1. pattern[0] is read first, so an empty pattern throws. For source [1,2,1,2,3],
        /// pattern [1,2,3] and start 0, the start at 0 matches 1,2 and then fails on 1. The search
        /// resumes at index 2 and returns 2.
        /// </summary>
        private static int FindPatternInArray(byte[] source, byte[] pattern, int startIndex)
        {
            var patternInd = 0;

            var foundIndex = Array.IndexOf(source, pattern[0], startIndex);
            if (foundIndex == -1) return -1;

            while (foundIndex + patternInd < source.Length)
            {
                if (source[foundIndex + patternInd] == pattern[patternInd])
                {
                    patternInd++;
                    if (patternInd == pattern.Length)
                    {
                        return foundIndex;
                    }
                }
                else
                {
                    foundIndex = Array.IndexOf(source, pattern[0], foundIndex + patternInd);
                    if (foundIndex == -1) return -1;
                    patternInd = 0;
                }
            }

            return -1;
        }
        #endregion
    }
}
