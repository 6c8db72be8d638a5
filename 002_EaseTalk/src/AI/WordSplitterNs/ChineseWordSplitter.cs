/*
 * Splits Chinese text into words using an in-memory word set, and learns new words from the pieces
 * that do not match. The static constructor fills _allWordSet from a serialized set of learned
 * words plus an encrypted predefined list. When that list cannot be read, it is restored from
 * sibling directories or from a downloaded archive. The private recursive SplitToMaxLengthWords
 * lists every segmentation built from the earliest match and the words overlapping it, and the
 * public overload passes that same result to NewWordLoginer on a background task. NewWordLoginer
 * counts how many distinct sentences each candidate appears in, adds the candidates that qualify
 * to both word sets, and raises EvLoginNewWords.
 */
using ErenLib;
using ErenLib.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace EaseTalk.AI.WordSplitterNs {
    /// <summary>
    /// 中文分词器
    /// 依赖于常用词表
    /// </summary>
    partial class ChineseWordSplitter {
        /// <summary>
        /// One piece of a segmentation: the span of Context given by StartIndex and Length. IsWord
        /// is set for a matched dictionary word, or for a gap piece whose whole text is a word.
        /// SplitInfo compares by reference, so equal spans built in different branches are separate
        /// objects, while GroupArrays shares the same objects among results with a common prefix.
        /// </summary>
        public class SplitInfo {
            public string Context;
            public int StartIndex;
            public int Length;
            public bool IsWord;
            /// <summary>
            /// Text and GetSplitedText both cut the span out of Context, and Substring throws if
            /// the span runs past its end.
            /// </summary>
            public string Text {
                get {
                    return Context.Substring(StartIndex, Length);
                }
            }
            public string GetSplitedText() {
                return Context.Substring(StartIndex, Length);
            }
            /// <summary>
            /// Exclusive end of the span: a piece at 2 with length 3 gives 5, which is where the
            /// next piece of the same segmentation starts.
            /// </summary>
            public int NextIndex {
                get {
                    return StartIndex + Length;
                }
            }
        }

        /// <summary>
        /// 登录新词后，触发该事件
        /// </summary>
        public static event EventHandler<LoginNewWordEventArgs> EvLoginNewWords;


        /// <summary>
        /// Longest span tried by every dictionary lookup here; the helpers in NewWordLoginer use
        /// the literal 7, which matches this value.
        /// </summary>
        public const int MaxWordLength = 7;
        public const int MinWordLength = 1;
        /// <summary>
        /// sb and _wcount collect the output of OnLoginNewWord for TestSplitSentences. The handler
        /// runs on background tasks, but only inside NewWordLoginer's _loginLock, so its appends do
        /// not interleave.
        /// </summary>
        private static StringBuilder sb = new StringBuilder();
        private static int _wcount = 0;
        /// <summary>
        /// 所有导入的词组
        /// </summary>
        static HashSet<string> _allWordSet;
        /// <summary>
        /// Guards _allWordSet between readers in IsDictWord and the background learning that adds
        /// words to it.
        /// </summary>
        private static readonly object _wordSetLock = new object();

        /// <summary>
        /// Persistent store for learned words: in the shown code only TryLoginNewWord adds to
        /// _s.Data, so the predefined list never enters it and a save writes just the learned
        /// words.
        /// </summary>
        private static ErenLib.FileSerializer.SeriableObject<HashSet<string>> _s;
        /// <summary>
        /// _s must hold the learned set before InitSplitEnv copies it and then appends the
        /// predefined list. Any exception thrown here is only logged.
        /// </summary>
        static ChineseWordSplitter() {
            try {
                _s = new ErenLib.FileSerializer.SeriableObject<HashSet<string>>(UpErHh5z3sWTeAnu0WLq4Q(101926), () => new HashSet<string>(), true, false, true);
                InitSplitEnv(_s.Data);
            }
            catch (Exception e) {
                Log.Exception(e, UpErHh5z3sWTeAnu0WLq4Q(101984), UpErHh5z3sWTeAnu0WLq4Q(101788), 577);
            }
        }

        /// <summary>
        /// 是否为词典中的词
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public static bool IsDictWord(string word) {
            // Null and empty strings are rejected before the lock is taken, so callers may pass
            // empty slices.
            if (string.IsNullOrEmpty(word)) return false;
            lock (_wordSetLock) {
                return _allWordSet.Contains(word);
            }
        }

        /// <summary>
        /// Copies dict into a new set instead of using it directly, so the predefined words added
        /// next do not enter the persisted set; TryLoginNewWord adds learned words to both sets
        /// separately.
        /// </summary>
        private static void InitSplitEnv(HashSet<string> dict) {
            _allWordSet = new HashSet<string>();
            _allWordSet.xAddRange(dict);
            LoadPreDefinedChineseWords();
        }

        static string Get私密词库Path() {
            return PathEx.StartUpPathOfExe + UpErHh5z3sWTeAnu0WLq4Q(102000);
        }

        /// <summary>
        /// 加载加密的预定义词库，失败时尝试恢复词库
        /// </summary>
        /// <param name="autoRestore"></param>
        static void LoadPreDefinedChineseWords(bool autoRestore = true) {
            // The file holds encrypted text. Only the first element of the decrypt result is used,
            // split into one word per non-empty line. A missing or empty file is turned into an
            // exception, so it takes the same restore path as a decrypt failure.
            try {
                string path = Get私密词库Path();
                string s = path.TryReadFile();
                if (string.IsNullOrEmpty(s)) throw new Exception(UpErHh5z3sWTeAnu0WLq4Q(102014));
                s = Cypto.Crypto.Decrypt(s)[0];
                string[] strs = s.xSplitByLine(StringSplitOptions.RemoveEmptyEntries);
                _allWordSet.xAddRange(strs);
            }
            catch (Exception e) {
                Log.Exception(e, UpErHh5z3sWTeAnu0WLq4Q(102026), UpErHh5z3sWTeAnu0WLq4Q(101788), 610);
                // Restore is tried at most once: the retry passes false, so a second failure falls
                // to the else branch. That branch logs and shows a message box whose action calls
                // Util.Nav, instead of recursing again.
                if (autoRestore && RestoreDict()) {
                    LoadPreDefinedChineseWords(false);
                }
                else {
                    string ss = UpErHh5z3sWTeAnu0WLq4Q(102082);
                    Log.Error(ss, UpErHh5z3sWTeAnu0WLq4Q(102026), UpErHh5z3sWTeAnu0WLq4Q(101788), 618);
                    Common.MsgBox.Show(ss, null, null, () => Util.Nav(UpErHh5z3sWTeAnu0WLq4Q(208090)));
                }
            }
        }

        static bool RestoreDict() {
            bool success = false;
            try {
                // The existing file is deleted first because File.Copy in RestoreDictFromBackup
                // does not overwrite, and a leftover file would make the copy throw.
                File.Delete(Get私密词库Path());
                // Backups in sibling directories are tried before the network. Any exception from
                // either path is logged and reported as false.
                if (!RestoreDictFromBackup()) {
                    success = RestoreDictFromServer();
                }
                else {
                    success = true;
                }
            }
            catch (Exception e) {
                Log.Exception(e, UpErHh5z3sWTeAnu0WLq4Q(102120), UpErHh5z3sWTeAnu0WLq4Q(101788), 644);
            }
            return success;
        }

        static bool RestoreDictFromServer() {
            bool success = false;
            try {
                // If an archive already sits at zipPath, it is reused without downloading and
                // simply unpacked again.
                string zipPath = PathEx.StartUpPathOfExe + UpErHh5z3sWTeAnu0WLq4Q(102146);
                if (!File.Exists(zipPath)) {
                    string downUrl = Net.Api.DownCommandApi.GetWordDictDownUrl();
                    if (!string.IsNullOrEmpty(downUrl)) {
                        // The URL suffix is checked with Util.Assert before the download starts.
                        Util.Assert(downUrl.EndsWith(UpErHh5z3sWTeAnu0WLq4Q(102166)), "", UpErHh5z3sWTeAnu0WLq4Q(102176), UpErHh5z3sWTeAnu0WLq4Q(101788), 659);
                        Log.Info(UpErHh5z3sWTeAnu0WLq4Q(102222));
                        ErenLib.Net.NetUtil.DownFile(downUrl, zipPath, 494531);
                        Log.Info(UpErHh5z3sWTeAnu0WLq4Q(102274));
                    }
                    else {
                        Log.Info(UpErHh5z3sWTeAnu0WLq4Q(102312));
                    }
                }
                // Success depends only on whether the dictionary file exists after unpacking. An
                // unzip failure is logged but does not by itself make the result false.
                if (File.Exists(zipPath)) {
                    try {
                        ErenLib.Misc.Zip.UnZipFile(zipPath, PathEx.StartUpPathOfExe, null);
                    }
                    catch (Exception e) {
                        Log.Error(UpErHh5z3sWTeAnu0WLq4Q(102364) + e.Message, UpErHh5z3sWTeAnu0WLq4Q(102176), UpErHh5z3sWTeAnu0WLq4Q(101788), 678);//解压失败
                    }
                    success = File.Exists(Get私密词库Path());
                }
            }
            catch (Exception e) {
                Log.Exception(e, UpErHh5z3sWTeAnu0WLq4Q(102176), UpErHh5z3sWTeAnu0WLq4Q(101788), 683);
            }
            return success;
        }

        /// <summary>
        /// Runs only the server restore path, including the download when the archive is absent,
        /// outside the normal backup-first order.
        /// </summary>
        public static void Test() {
            RestoreDictFromServer();
        }

        /// <summary>
        /// 尝试从同级目录中恢复词库（词库丢失时使用）
        /// </summary>
        /// <returns></returns>
        static bool RestoreDictFromBackup() {
            // Stops at the first directory whose copy yields the file. An exception from File.Copy
            // escapes to RestoreDict's handler instead of moving on to the next directory.
            bool success = false;
            List<string> paths = GetSiblingDirectories();
            foreach (var item in paths) {
                string foundPath = FindDictFileInDir(item);
                if (!string.IsNullOrEmpty(foundPath)) {
                    string saveto = Get私密词库Path();
                    File.Copy(foundPath, saveto);
                    success = File.Exists(saveto);
                    if (success) {
                        break;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// 在目录中查找合适的词库文件，找不到则返回null
        /// </summary>
        /// <param name="parntPath"></param>
        /// <returns></returns>
        static string FindDictFileInDir(string parntPath) {
            string foundPath = null;
            // A file is accepted only if it has the live dictionary's file name and exactly the
            // expected byte length, so copies of any other size are skipped.
            string fName = Path.Combine(parntPath, UpErHh5z3sWTeAnu0WLq4Q(102000));
            if (File.Exists(fName)) {
                FileInfo fi = new FileInfo(fName);
                if (fi.Length == 818144) {
                    foundPath = fName;
                }
            }
            return foundPath;
        }

        /// <summary>
        /// 搜索上一层目录同级
        /// </summary>
        /// <returns></returns>
        static List<string> GetSiblingDirectories() {
            // Looks one level above the executable's directory and keeps the subdirectories whose
            // section from GetRightSectionOfPath starts with a fixed prefix. The executable's own
            // directory is included when its name matches.
            string path = PathEx.ParentOfExePath;
            string[] dirs = Directory.GetDirectories(path);
            return dirs?.Where(x => x.GetRightSectionOfPath(true, 1).StartsWith(UpErHh5z3sWTeAnu0WLq4Q(108))).ToList();
        }

        /// <summary>
        /// 按词典切分字符串，返回所有可能的切分组合，并在后台登录新词
        /// </summary>
        /// <param name="s"></param>
        /// <param name="toSimplifiedChinese"></param>
        /// <returns></returns>
        public static List<List<SplitInfo>> SplitToMaxLengthWords(string s, bool toSimplifiedChinese = false) {
            // Conversion happens before splitting, so every SplitInfo offset refers to the
            // converted string held in Context, not to the caller's text.
            if (toSimplifiedChinese) s= StringEx.xToSimplifiedChinese(s, false);
            List<List<SplitInfo>> xlist = SplitToMaxLengthWords(s, 0);

            // Learning is started and not awaited, so the method returns at once. The background
            // task reads the same list and SplitInfo objects that are returned to the caller, and
            // exceptions are logged inside the task.
            Task.Factory.StartNew(() => {
                try {
                    //生成词组
                    NewWordLoginer.LoginNewWords(xlist);
                }
                catch (Exception e) {
                    Log.Exception(e, UpErHh5z3sWTeAnu0WLq4Q(488988), UpErHh5z3sWTeAnu0WLq4Q(101788), 48);
                }
            });
            return xlist;
        }

        /// <summary>
        /// 根据切分结果，返回命中的词在字符串中的位置
        /// </summary>
        /// <param name="a"></param>
        /// <param name="toSimplifiedChinese"></param>
        /// <returns></returns>
        public static List<ErenLib.Misc.IndexRange> SplitAndGetMatchedItem命中情况(string a, bool toSimplifiedChinese = false) {
            List<ErenLib.Misc.IndexRange> list = new List<ErenLib.Misc.IndexRange>();
            var xlist = SplitToMaxLengthWords(a, toSimplifiedChinese);
            // Keys join start and length with a separator, so each span is kept once however many
            // segmentations contain it. Non-word gap pieces are kept as well as words.
            var hshSplitInfoWithIndex = new Dictionary<string, SplitInfo>();
            foreach (var xInner in xlist) {
                foreach (var item in xInner) {
                    string index = item.StartIndex + UpErHh5z3sWTeAnu0WLq4Q(33530) + item.Length;

                    if (!hshSplitInfoWithIndex.ContainsKey(index)) {
                        hshSplitInfoWithIndex[index] = item;
                        // Sub-words are gathered only the first time a span is seen. For a piece
                        // at 0 with length 3 whose first two characters and last character are
                        // words, the keys are (0,3), (0,2) and (2,1).
                        var newWordList = GetSubWords(item);
                        foreach (var xword in newWordList) {
                            string newIndex = xword.StartIndex + UpErHh5z3sWTeAnu0WLq4Q(33530) + xword.Length;
                            if (!hshSplitInfoWithIndex.ContainsKey(newIndex)) {
                                hshSplitInfoWithIndex[newIndex] = xword;
                            }
                        }
                    }
                }
            }
            foreach (var item in hshSplitInfoWithIndex) {
                list.Add(new ErenLib.Misc.IndexRange(item.Value.StartIndex, item.Value.Length));
            }
            // Ranges come out ordered by start, but ranges that share a start have no defined
            // order because List.Sort is not stable.
            list.Sort((l, r) => l.Start.CompareTo(r.Start));
            return list;
        }


        /// <summary>
        /// 新词的子集可能也是新词，再次分割
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private static List<SplitInfo> GetSubWords(SplitInfo item) {
            List<SplitInfo> list = new List<SplitInfo>();
            // Tries every substring inside the span, from length 1 up to 7 or the span's end. A
            // span of length n therefore needs at most n*7 lookups, and the span itself is
            // returned when it is a word of at most 7 characters.
            for (int i = item.StartIndex; i < item.NextIndex; i++) {
                int maxLength = Math.Min(MaxWordLength, item.NextIndex - i);
                for (int j = MinWordLength; j <= maxLength; j++) {
                    string ss = item.Context.Substring(i, j);
                    if (IsDictWord(ss)) {
                        list.Add(new SplitInfo() { Context = item.Context, IsWord = true, Length = j, StartIndex = i });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 获取不重复的词语
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static List<string> GetDistinctWords(string s) {
            // Collects the texts of every segmentation, gap pieces included, so the result can
            // hold strings that are not in the dictionary. The call also starts background
            // learning, like any public split.
            List<List<SplitInfo>> list = SplitToMaxLengthWords(s);
            HashSet<string> set = new HashSet<string>();
            foreach (var v1 in list) {
                foreach (var v2 in v1) {
                    set.Add(v2.Text);
                }
            }
            return set.ToList();
        }

        /// <summary>
        /// 对测试文本逐句分词，并输出登录的新词
        /// </summary>
        private static void TestSplitSentences() {
            List<string> sentences = LoadTestSentences();
            EvLoginNewWords += OnLoginNewWord;
            foreach (string sentence in sentences) {
                // Each split converts to simplified characters and starts learning on a background
                // task. SaveToFile then writes the learned set held by _s.
                SplitToMaxLengthWords(sentence, true);
            }
            _s.SaveToFile(true);
            Common.CUtil.ShowText(sb.ToString());
        }

        /// <summary>
        /// 对测试句子分词，并输出切分结果
        /// </summary>
        private static void TestSplitSample() {
            string text = UpErHh5z3sWTeAnu0WLq4Q(85980);
            StringBuilder builder = new StringBuilder();
            List<List<SplitInfo>> result = SplitToMaxLengthWords(text, false);
            builder.AppendLine(FormatSplitResult(text, result));
            Common.CUtil.ShowText(builder.ToString());
        }

        private static void OnLoginNewWord(object sender, LoginNewWordEventArgs e) {
            _wcount++;
            // Each entry is a running count followed by a fixed suffix, then the event argument's
            // text on its own line.
            sb.AppendLine(_wcount.ToString() + UpErHh5z3sWTeAnu0WLq4Q(3706));
            sb.AppendLine(e.ToString());
        }

        private static string FormatSplitResult(string text, List<List<SplitInfo>> result) {
            StringBuilder builder = new StringBuilder();
            // Writes a header line holding the text, then one line per segmentation numbered from
            // 1. Word pieces and gap pieces use two different format strings.
            builder.AppendLine(UpErHh5z3sWTeAnu0WLq4Q(85998) + text);
            for (int i = 0; i < result.Count; i++) {
                builder.Append(UpErHh5z3sWTeAnu0WLq4Q(86008) + (i + 1) + UpErHh5z3sWTeAnu0WLq4Q(3706));
                foreach (SplitInfo info in result[i]) {
                    if (info.IsWord) {
                        builder.Append(string.Format(UpErHh5z3sWTeAnu0WLq4Q(86016), info.Context.Substring(info.StartIndex, info.Length)));
                    }
                    else {
                        builder.Append(string.Format(UpErHh5z3sWTeAnu0WLq4Q(86030), info.Context.Substring(info.StartIndex, info.Length)));
                    }
                }
                builder.AppendLine();
            }
            return builder.ToString();
        }

        /// <summary>
        /// 读取测试文本，按连续的中文字符分成句子
        /// </summary>
        /// <returns></returns>
        private static List<string> LoadTestSentences() {
            // Reads the file as GB2312 and cuts it into maximal runs of characters for which
            // xIsChinese holds; all other characters only separate sentences.
            string text = UpErHh5z3sWTeAnu0WLq4Q(101708).TryReadFile(Util.EncodingGb2312);
            List<string> list = new List<string>();
            int start = 0;
            while (start < text.Length) {
                start = FindChineseChar(text, start);
                if (start < 0) {
                    break;
                }
                // The search for the end starts one past start, since the character at start is
                // already known to be Chinese. A run that reaches the end of the text takes
                // text.Length as its end.
                int end = FindNonChineseChar(text, start + 1);
                if (end < 0) end = text.Length;
                list.Add(text.Substring(start, end - start));
                // Skipping past end is safe because the character at end was just found to be
                // non-Chinese. For "ab中文,好", runs are 中文 at 2 to 4, then start becomes 5 and 好
                // runs to 6.
                start = end + 1;
            }
            return list;
        }

        /// <summary>
        /// Both scanners return -1 when no matching character remains, and the caller treats that
        /// as the end of the text.
        /// </summary>
        private static int FindNonChineseChar(string s, int startIndex) {
            for (int i = startIndex; i < s.Length; i++) {
                if (!s[i].xIsChinese()) return i;
            }
            return -1;
        }

        private static int FindChineseChar(string s, int startIndex) {
            for (int i = startIndex; i < s.Length; i++) {
                if (s[i].xIsChinese()) return i;
            }
            return -1;
        }

        /// <summary>
        /// 紧密分割算法：先合体，再分割
        /// </summary>
        /// <param name="s"></param>
        /// <param name="startIndex"></param>
        private static List<List<SplitInfo>> SplitToMaxLengthWords(string s, int startIndex) {
            List<List<SplitInfo>> list = new List<List<SplitInfo>>();//返回一个列表，由多种可能组成
            // Reaching the end yields an empty list. GroupArrays treats that as nothing to append,
            // so the last prefix becomes a complete segmentation.
            if (startIndex >= s.Length) return list;
            // The candidates are the earliest longest word at or after startIndex, plus any words
            // that start inside it and end after it.
            List<SplitInfo> v0 = GetDeatiledWordsFromPos(s, startIndex);
            // With no dictionary word anywhere in the rest of the text, the whole remainder
            // becomes one non-word piece and recursion stops.
            if (v0.Count == 0) {
                SplitInfo info = new SplitInfo() {
                    IsWord = false,
                    Context = s,
                    StartIndex = startIndex,
                    Length = s.Length - startIndex
                };
                List<SplitInfo> l1 = new List<SplitInfo>() { info };
                list.Add(l1);
            }
            else {
                // Each candidate starts its own branch. With dictionary {AB, BCD} and s = ABCD,
                // the candidates are AB at 0 and BCD at 1. The AB branch finds no word from 2 and
                // ends with non-word CD, giving [AB, CD]. The BCD branch gets gap A and then BCD,
                // giving [A, BCD].
                foreach (var keyWord in v0) {
                    List<SplitInfo> l1 = new List<SplitInfo>();
                    int len = keyWord.Length;
                    int realStart = keyWord.StartIndex;
                    // Text skipped between startIndex and the candidate becomes its own piece. It
                    // is marked as a word only if the whole gap is in the dictionary, as when the
                    // gap is a shorter word sharing its start with the first candidate.
                    if (realStart > startIndex) {

                        int v0Len = realStart - startIndex;
                        bool v01 = IsDictWord(s.Substring(startIndex, v0Len));
                        SplitInfo v0Word = new SplitInfo {
                            IsWord = v01,
                            Context = s,
                            StartIndex = startIndex,
                            Length = v0Len,
                        };

                        l1.Add(v0Word);
                    }
                    SplitInfo v1 = new SplitInfo() {
                        IsWord = true,
                        Context = s,
                        StartIndex = realStart,
                        Length = len,
                    };

                    l1.Add(v1);

                    //递归
                    List<List<SplitInfo>> l2 = SplitToMaxLengthWords(s, v1.NextIndex);
                    // Every tail from the recursion gets this prefix. Branches multiply, so
                    // heavily overlapping text can produce many segmentations.
                    list.AddRange(GroupArrays(l1, l2));
                }
            }
            return list;
        }

        /// <summary>
        /// 将某段重新分割，切割出多种可能性
        /// </summary>
        /// <param name="s"></param>
        /// <param name="startIndex"></param>
        /// <param name="fromidx"></param>
        /// <param name="toidx"></param>
        /// <returns></returns>
        private static List<List<SplitInfo>> SplitOverlappedWord(string s, int startIndex, int fromidx, int toidx) {
            // Collects segmentations for each word that starts within fromidx..toidx and runs past
            // toidx. Each one is a gap from startIndex, the word, and every tail after it.
            List<List<SplitInfo>> result = new List<List<SplitInfo>>();
            int key = fromidx;
            while (key <= toidx) {
                int overlappedIsWord = HasOverlappedWord(s, key, out int len);
                // HasOverlappedWord only returns positions at or after key, which is never below
                // fromidx, so the assertion holds for any result other than -1.
                Util.Assert(overlappedIsWord < 0 || overlappedIsWord >= fromidx, "", UpErHh5z3sWTeAnu0WLq4Q(101746), UpErHh5z3sWTeAnu0WLq4Q(101788), 463);
                // A word qualifies only if it starts inside [fromidx, toidx] and ends beyond
                // toidx. The first word that fails this ends the loop, so later positions are not
                // examined.
                if (overlappedIsWord >= fromidx && overlappedIsWord <= toidx && overlappedIsWord + len > toidx + 1) {
                    List<SplitInfo> l1 = new List<SplitInfo>();
                    // The gap runs from startIndex to the word's start; when the word begins at
                    // startIndex, this piece has length 0.
                    l1.Add(new SplitInfo() { IsWord = IsDictWord(s.Substring(startIndex, overlappedIsWord - startIndex)), Context = s, StartIndex = startIndex, Length = overlappedIsWord - startIndex });
                    l1.Add(new SplitInfo() { IsWord = true, Context = s, StartIndex = overlappedIsWord, Length = len });


                    var recursizeResult = SplitToMaxLengthWords(s, overlappedIsWord + len);
                    result.AddRange(GroupArrays(l1, recursizeResult));
                    // Scanning resumes one past the word's start, so each later word found must
                    // begin after the previous one.
                    key = overlappedIsWord + 1;
                }
                else {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// When A is empty, B's inner lists are returned as they are, not copied. When B is empty,
        /// the result holds A itself. Otherwise each result is a new list that starts with A's
        /// objects, so the same SplitInfo instances appear in several segmentations.
        /// </summary>
        private static List<List<SplitInfo>> GroupArrays(List<SplitInfo> A, List<List<SplitInfo>> B) {
            List<List<SplitInfo>> result = new List<List<SplitInfo>>();//生成的集合
            if (A.xIsNullOrEmpty()) {
                result.AddRange(B);
            }
            else if (B.xIsNullOrEmpty()) {
                result.Add(A);
            }
            else {
                foreach (var item in B) {
                    List<SplitInfo> list = new List<SplitInfo>();
                    list.AddRange(A);
                    list.AddRange(item);
                    result.Add(list);
                }
            }
            return result;
        }
        /// <summary>
        /// 查找有结果的剪切结果
        /// </summary>
        /// <param name="s"></param>
        /// <param name="startIndex"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        private static int HasOverlappedWord(string s, int startIndex, out int len) {
            // Scans positions from startIndex and, at each one, tries lengths from the longest
            // allowed down to 1. It returns the first position holding any word, with the longest
            // word there. For s = XABC with dictionary {AB, ABC}, position 1 matches ABC first and
            // returns 1 with len 3. With no match it returns -1 and len stays -1.
            len = -1;
            int outerMax = s.Length;
            for (int i = startIndex; i < outerMax; i++) {
                int innerMax = Math.Min(outerMax - i, MaxWordLength);
                for (int j = innerMax; j > 0; j--) {
                    string ss = s.Substring(i, j);
                    if (IsDictWord(ss)) {
                        len = j;
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// 将一段，分解为n段，最大为长度MaxWordLength
        /// </summary>
        /// <param name="s"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        private static List<SplitInfo> GetDeatiledWordsFromPos(string s, int startIndex) {
            List<SplitInfo> list = new List<SplitInfo>();
            int len;
            int start = HasOverlappedWord(s, startIndex, out len);
            if (start >= startIndex) {
                list.Add(new SplitInfo() { Context = s, StartIndex = start, IsWord = true, Length = len });

                int end = start + len;
                // Scanning restarts at startIndex + 1, not at the word's start. Positions before
                // the word only find that same word again, which fails the length test below and
                // is skipped.
                startIndex++;
                while (startIndex < end) {
                    int overlappedIsWord = HasOverlappedWord(s, startIndex, out int len1);
                    // The loop ends at the first search that finds nothing or finds a word at or
                    // after end, since words from there on cannot overlap the first word.
                    if (overlappedIsWord < startIndex || overlappedIsWord >= end) break;
                    // Words ending at or before end lie inside the first word and are not offered
                    // as alternatives.
                    if ((overlappedIsWord + len1) > end) {
                        list.Add(new SplitInfo() { Context = s, StartIndex = overlappedIsWord, IsWord = true, Length = len1 });
                    }
                    startIndex++;
                }
            }
            return list;
        }

        /// <summary>
        /// Learns new words from the non-word pieces of segmentations. All of its state is in
        /// static fields shared by every background task.
        /// </summary>
        class NewWordLoginer {

            private const int NewWordMinLength = 1;
            /// <summary>
            /// Candidates built in TryLoginNewWord stay within NewWordMaxLength characters through
            /// the left and right budgets.
            /// </summary>
            private const int NewWordMaxLength = 4;
            /// <summary>
            /// 每60分钟刷新1次
            /// </summary>
            private static ConcurrentDictionary<string, int[]> _unSplitDict;
            /// <summary>
            /// _unSplitDict maps each candidate to the hash codes of the distinct sentences it was
            /// seen in. This field marks when that map was started, so RefreshUnSplitDict can
            /// replace it after 60 minutes.
            /// </summary>
            private static DateTime _unSplitDictCreateTime;
            /// <summary>
            /// Serializes whole learning passes, since background tasks from separate splits can
            /// run at the same time.
            /// </summary>
            private static readonly object _loginLock = new object();


            static NewWordLoginer() {
                _unSplitDict = new ConcurrentDictionary<string, int[]>();
                _unSplitDictCreateTime = DateTime.Now;
            }
            /// <summary>
            /// 根据SplitToMaxLengthWords的结果，
            /// 取出所有的非词片段，与所有的切分项对比，
            /// 发现新词并登录
            /// </summary>
            /// <param name="x">分析结果的列表</param>
            public static void LoginNewWords(List<List<SplitInfo>> x) {
                lock (_loginLock) {
                    List<SplitInfo> notGroupWordsList = GetNotWordItems(x);
                    List<SplitInfo> allWordsList = GetAllItems(x);
                    // GetLeftOverlaps and GetRightOverlaps stop at the first item past their
                    // range, so they depend on this ascending order.
                    allWordsList.Sort((l, r) => l.StartIndex.CompareTo(r.StartIndex));
                    foreach (SplitInfo notGroupWord in notGroupWordsList) {
                        // A gap is skipped when two adjacent items already reach across its start,
                        // or when another item's text contains its text.
                        if (!HasJoinedNeighbours(notGroupWord, allWordsList) && !IsContainedByOther(notGroupWord, allWordsList)) {
                            TryLoginNewWord(notGroupWord);
                        }
                    }
                }
            }

            private static void RefreshUnSplitDict(bool wipeOut = false) {
                // The non-short-circuit | still evaluates the time test when wipeOut is true.
                // Either condition replaces the map with an empty one and drops all counts.
                if (DateTimeEx.xIsTimeElapseMoreThanMinute(_unSplitDictCreateTime, 60) | wipeOut) {
                    _unSplitDictCreateTime = DateTime.Now;
                    _unSplitDict = new ConcurrentDictionary<string, int[]>();
                }
            }

            /// <summary>
            /// 以非词片段及其左右组合作为候选，满足条件的登录为新词
            /// </summary>
            private static void TryLoginNewWord(SplitInfo w) {
                // Candidates are the gap itself, left+gap, gap+right, and left+gap+right when the
                // joined length is at most NewWordMaxLength. For a one-character gap X with left
                // combination AB and right combination C, this gives X, ABX, XC and ABXC.
                HashSet<string> xShorter = new HashSet<string>();
                string str = w.Text;
                xShorter.Add(str);

                HashSet<string> hsh = GetLeftCombinations(w);
                foreach (string item in hsh) {
                    xShorter.Add(item + str);
                }
                HashSet<string> hshRight = GetRightCombinations(w);
                HashSet<string> add1 = new HashSet<string>();
                foreach (var item in xShorter) {
                    foreach (var item2 in hshRight) {
                        if (item.Length + item2.Length <= NewWordMaxLength) {
                            add1.Add(item + item2);
                        }
                    }
                }
                foreach (var item2 in hshRight) {
                    xShorter.Add(str + item2);
                }

                xShorter.xAddRange(add1);
                List<string> xList = xShorter.ToList();
                // Longest candidates are tested first, so they are recorded in _unSplitDict before
                // shorter ones and HasLongerNewWord can see them.
                xList.Sort((l, r) => r.Length.CompareTo(l.Length));
                foreach (var ab in xList) {
                    // IsMeetNewWordCondition records this sentence for the candidate even when it
                    // returns false.
                    if (IsMeetNewWordCondition(ab, w.Context)) {
                        lock (ChineseWordSplitter._wordSetLock) {
                            // The word goes into the live set under the lock and into the
                            // persisted set, which is marked dirty for a later save. The event is
                            // raised with a null sender on this background thread.
                            ChineseWordSplitter._allWordSet.Add(ab);
                        }
                        _s.Data.Add(ab);
                        _s.IsDirty = true;
                        LoginNewWordEventArgs arg = new LoginNewWordEventArgs(ab);
                        EvLoginNewWords?.Invoke(null, arg);
                        // After a word is learned, the sentences that produced it stop counting
                        // toward other candidates.
                        RemoveUnSplitDictItems(ab);
                    }
                }
            }

            /// <summary>
            /// 返回一段新词右侧可能存在的组合词集合
            /// </summary>
            /// <param name="item"></param>
            /// <returns></returns>
            private static HashSet<string> GetRightCombinations(SplitInfo item) {
                HashSet<string> hsh = new HashSet<string>();
                // The budget is what NewWordMaxLength leaves after the item, limited by the
                // characters left in the sentence. GetNotWordItems keeps gaps of at most 4, so the
                // budget is never negative.
                int startRightBit = Math.Min(NewWordMaxLength - item.Length, item.Context.Length - item.NextIndex);

                // Prefers the longest dictionary word right after the item within the budget.
                // Failing that, it takes the non-word run up to where a word begins.
                string word = GetExistingWordFromStart(item, item.NextIndex, startRightBit);
                if (string.IsNullOrEmpty(word)) {
                    word = GetRightSpanWord(item, item.NextIndex, startRightBit);
                }
                if (!string.IsNullOrEmpty(word)) {
                    hsh.Add(word);
                    int bitSubs = startRightBit - word.Length;
                    // While budget remains, the item is extended by the found word and the search
                    // repeats, with the word put in front of each deeper result. For item X in
                    // XCD, where C and D are words but CD is not, the budget is 2, C is found, the
                    // extended item XC finds D, and the result is {C, CD}.
                    if (bitSubs > 0) {
                        SplitInfo word2 = new SplitInfo() {
                            Context = item.Context,
                            IsWord = false,
                            Length = item.Length + word.Length,
                            StartIndex = item.StartIndex
                        };
                        var result = GetRightCombinations(word2);
                        foreach (var item2 in result) {
                            hsh.Add(word + item2);
                        }
                    }
                }
                return hsh;
            }

            private static string GetRightSpanWord(SplitInfo item, int start, int len) {
                string big = "";
                // Checks each position after start inside the budget, and a later hit overwrites
                // an earlier one. The result is the longest run from start that ends where some
                // word begins, or empty when there is none.
                for (int i = start + 1; i < start + len; i++) {
                    if (IsWordStartingAt(item, i)) {
                        big = item.Context.Substring(start, i - start);
                    }
                }
                return big;
            }

            private static string GetLeftSpanWord(SplitInfo item, int start, int len) {
                string big = "";
                // Walks left from start-2; a word ending at i makes the run from i+1 to start-1
                // the result, and the smallest such i wins. For start 5 and len 3, i takes 3, 2
                // and 1, giving runs of length 1, 2 and 3.
                for (int i = start - 2; i > start - len - 2; i--) {
                    if (IsWordEndingAt(item, i)) {
                        big = item.Context.Substring(i + 1, start - i - 1);
                    }
                }
                return big;
            }

            /// <summary>
            /// 是否存在以i结尾的词
            /// </summary>
            /// <param name="item"></param>
            /// <param name="i"></param>
            /// <returns></returns>
            private static bool IsWordEndingAt(SplitInfo item, int i) {
                // Tries words of up to 7 characters that end at i, bounded by i+1 so the start
                // index never goes negative.
                int max = Math.Min(7, i + 1);
                for (int j = 1; j <= max; j++) {
                    if (IsExistWord(item, i + 1 - j, j)) return true;
                }
                return false;
            }

            /// <summary>
            /// 是否存在以i开始的词
            /// </summary>
            /// <param name="item"></param>
            /// <param name="i"></param>
            /// <returns></returns>
            private static bool IsWordStartingAt(SplitInfo item, int i) {
                // Tries words of up to 7 characters that start at i, bounded by the characters
                // left in Context.
                int max = Math.Min(7, item.Context.Length - i);
                for (int j = 1; j <= max; j++) {
                    if (IsExistWord(item, i, j)) return true;
                }
                return false;
            }

            private static bool IsExistWord(SplitInfo item, int i, int len) {
                string word = item.Context.Substring(i, len);
                return ChineseWordSplitter.IsDictWord(word);
            }

            private static string GetExistingWordFromStart(SplitInfo item, int start, int len) {
                //需要倒序返回以使相关性长的位于最右端，便于失败时查找。
                for (int j = len; j > 0; j--) {
                    string ss = item.Context.Substring(start, j);
                    if (ChineseWordSplitter.IsDictWord(ss)) {
                        return ss;
                    }
                }
                return null;
            }

            /// <summary>
            /// 返回一段新词左侧可能存在的组合词集合
            /// </summary>
            /// <param name="item"></param>
            /// <returns></returns>
            private static HashSet<string> GetLeftCombinations(SplitInfo item) {
                HashSet<string> hsh = new HashSet<string>();
                // Mirror of the right-hand budget, limited by the characters before the item
                // instead of after it.
                int startLeftBit = Math.Min(NewWordMaxLength - item.Length, item.StartIndex);
                string word = GetExistingWordFromEnd(item, item.StartIndex, startLeftBit);
                if (string.IsNullOrEmpty(word)) {
                    word = GetLeftSpanWord(item, item.StartIndex, startLeftBit);
                }
                if (!string.IsNullOrEmpty(word)) {
                    hsh.Add(word);
                    int bitSubs = startLeftBit - word.Length;
                    if (bitSubs > 0) {
                        // The extended item starts word.Length earlier, so deeper results lie
                        // further left and are placed in front of word.
                        SplitInfo word2 = new SplitInfo() {
                            Context = item.Context,
                            IsWord = false,
                            Length = item.Length + word.Length,
                            StartIndex = item.StartIndex - word.Length
                        };
                        var result = GetLeftCombinations(word2);
                        foreach (var item2 in result) {
                            hsh.Add(item2 + word);
                        }
                    }
                }

                return hsh;
            }

            private static string GetExistingWordFromEnd(SplitInfo item, int start, int len) {
                // Reads leftwards from item.StartIndex and ignores start; the only caller passes
                // item.StartIndex as start, so the two agree.
                for (int i = len; i > 0; i--) {
                    string ss = item.Context.Substring(item.StartIndex - i, i);
                    if (ChineseWordSplitter.IsDictWord(ss)) {
                        return ss;
                    }
                }
                return null;
            }

            /// <summary>
            /// 登录前检测上下文条件
            /// </summary>
            /// <param name="leftCount"></param>
            /// <param name="rightCount"></param>
            /// <param name="position"></param>
            /// <param name="item"></param>
            /// <returns></returns>
            private static bool IsMeetContextCondition(int leftCount, int rightCount, int position, SplitInfo item) {
                // Requires at least one neighbouring character in total, and at least two for
                // items longer than one character.
                if (leftCount + rightCount < 1) return false;
                if (leftCount + rightCount == 1 && item.Length > 1) return false;
                string indexLeftBit = "";
                string indexRightBit = "";
                // The left and right bits are the parts of the window from position - leftCount to
                // position + rightCount that lie outside the item. A size that is not positive
                // leaves that bit empty.
                int xLeftBitIndex = item.StartIndex - (position - leftCount);
                if (xLeftBitIndex > 0) {
                    indexLeftBit = item.Context.Substring(item.StartIndex - xLeftBitIndex, xLeftBitIndex);
                }
                int xRightBitIndex = position + rightCount - item.NextIndex;
                if (xRightBitIndex > 0) {
                    indexRightBit = item.Context.Substring(item.NextIndex, xRightBitIndex);
                }
                if (indexLeftBit.Length > 0) {
                    // A bit fails if it holds two successive words, or if a dictionary word
                    // reaching further from the item exists on that side.
                    if (HasTwoWords(indexLeftBit) ||
                        HasLongerWordOnLeft(indexLeftBit, item)) {
                        return false;
                    }
                }
                if (indexRightBit.Length > 0) {
                    if (HasTwoWords(indexRightBit) ||
                        HasLongerWordOnRight(indexRightBit, item)) {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// 字符串中是否存在一个词，且其右侧还存在词
            /// </summary>
            /// <param name="right"></param>
            /// <returns></returns>
            private static bool HasTwoWords(string right) {
                // For each start, tries lengths longest first, and returns true as soon as a word
                // is followed by any word in the rest of the string. For AB where A and B are
                // words it returns true; where only AB is a word it returns false.
                for (int i = 0; i < right.Length; i++) {
                    for (int j = right.Length - i; j >= 1; j--) {
                        string ss = right.Substring(i, j);
                        if (ChineseWordSplitter.IsDictWord(ss)) {
                            //查ss的右侧是否存在词
                            if (HasAnyWord(right.Substring(i + j))) return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// 从item左侧取出比left更长的一块，检查是否为词
            /// </summary>
            /// <param name="left"></param>
            /// <param name="item"></param>
            /// <returns></returns>
            private static bool HasLongerWordOnLeft(string left, SplitInfo item) {
                // Tries lengths from left.Length + 1 up to 7, capped by the characters before the
                // item, each ending right before the item.
                for (int j = left.Length + 1; j <= Math.Min(item.StartIndex, 7); j++) {
                    string ss = item.Context.Substring(item.StartIndex - j, j);
                    if (ChineseWordSplitter.IsDictWord(ss)) return true;
                }
                return false;
            }

            /// <summary>
            /// 查字符串中是否存在词
            /// </summary>
            /// <param name="left"></param>
            /// <returns></returns>
            private static bool HasAnyWord(string left) {
                // Empty input returns false without any lookup.
                for (int i = 0; i < left.Length; i++) {
                    for (int j = left.Length - i; j >= 1; j--) {
                        string ss = left.Substring(i, j);
                        if (ChineseWordSplitter.IsDictWord(ss)) return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// 从item右侧取出比right更长的一块，检查是否为词
            /// </summary>
            /// <param name="right"></param>
            /// <param name="item"></param>
            /// <returns></returns>
            private static bool HasLongerWordOnRight(string right, SplitInfo item) {
                // Mirror of HasLongerWordOnLeft, reading right from NextIndex and capped by the
                // characters left in Context.
                for (int j = right.Length + 1; j <= Math.Min(item.Context.Length - item.NextIndex, 7); j++) {
                    string we = item.Context.Substring(item.NextIndex, j);
                    if (ChineseWordSplitter.IsDictWord(we)) return true;
                }
                return false;
            }

            /// <summary>
            /// 新词登录后，从未分割词表中移除其出现过的上下文
            /// </summary>
            /// <param name="s"></param>
            private static void RemoveUnSplitDictItems(string s) {
                try {
                    if (_unSplitDict.ContainsKey(s)) {
                        int[] contexts = _unSplitDict[s];
                        List<string> keysToRemove = new List<string>();
                        // Enumerating a ConcurrentDictionary while assigning to it does not throw.
                        // Every key, s included, has those context hashes removed.
                        foreach (var item in _unSplitDict) {
                            int[] rest = RemoveContext(item.Value, contexts);
                            _unSplitDict[item.Key] = rest;
                            if (rest.Length == 0) keysToRemove.Add(item.Key);
                        }
                        // s is removed even if some of its hashes remain, and every key whose
                        // contexts are all gone is removed too.
                        keysToRemove.Add(s);
                        foreach (string key in keysToRemove) {
                            _unSplitDict.xTryRemove(key);
                        }
                    }
                }
                catch (Exception e) {
                    // Running out of memory drops the whole map before the exception is logged.
                    if (e is OutOfMemoryException) {
                        RefreshUnSplitDict(true);
                    }
                    Log.Exception(e, UpErHh5z3sWTeAnu0WLq4Q(488360), UpErHh5z3sWTeAnu0WLq4Q(101788), 1215);
                }
            }

            private static int[] RemoveContext(int[] v, int[] remove) {
                bool found = false;
                for (int i = 0; i < v.Length; i++) {
                    try {
                        // The first pass only checks for any overlap. When nothing matches, the
                        // same array instance is returned and no copy is made.
                        if (remove.Contains(v[i])) {
                            found = true;
                            break;
                        }
                    }
                    catch (Exception e) {
                        Log.Exception(e, UpErHh5z3sWTeAnu0WLq4Q(488408), UpErHh5z3sWTeAnu0WLq4Q(101788), 1234);
                    }
                }
                int[] result = v;
                if (found) {
                    List<int> list = new List<int>(v.Length);
                    for (int i = 0; i < v.Length; i++) {
                        try {
                            int context = v[i];
                            if (!remove.Contains(context)) {
                                list.Add(context);
                            }
                        }
                        catch (Exception e) {
                            Log.Exception(e, UpErHh5z3sWTeAnu0WLq4Q(488408), UpErHh5z3sWTeAnu0WLq4Q(101788), 1252);
                        }
                    }
                    result = list.ToArray();
                }
                return result;
            }

            /// <summary>
            /// 记录候选词出现的上下文，出现的上下文足够多时，才可以登录为新词
            /// </summary>
            /// <param name="s"></param>
            /// <param name="context"></param>
            /// <returns></returns>
            private static bool IsMeetNewWordCondition(string s, string context) {
                try {
                    RefreshUnSplitDict(false);
                    // Sentences are told apart by string hash code, so two different sentences
                    // with equal hashes count once, and splitting the same sentence again adds
                    // nothing.
                    int hash = context.GetHashCode();
                    if (_unSplitDict.ContainsKey(s)) {
                        int[] contexts = _unSplitDict[s];
                        if (!contexts.Contains(hash)) {
                            List<int> list = new List<int>(contexts);
                            list.Add(hash);
                            contexts = list.ToArray();
                            _unSplitDict[s] = contexts;
                        }
                        // A candidate needs at least 3 sentences. A single character needs more
                        // than 20, a candidate with a dictionary prefix or suffix needs at least
                        // 5, and one whose count is too close to a longer candidate's is refused.
                        // A 2-character candidate with no dictionary parts, seen in 3 sentences
                        // and with no longer rival, is accepted.
                        if (contexts.Length < 3) return false;
                        if (s.Length == 1) return contexts.Length > 20;
                        if ((HasWordPrefix(s) || HasWordSuffix(s)) && contexts.Length < 5) return false;
                        if (s.Length > 1 && HasLongerNewWord(s, contexts.Length)) {
                            return false;
                        }
                        return true;
                    }
                    // A first sighting only starts the record and returns false.
                    _unSplitDict[s] = new int[] { hash };
                }
                catch (Exception e) {
                    if (e is OutOfMemoryException) {
                        RefreshUnSplitDict(true);
                    }
                    Log.Exception(e, UpErHh5z3sWTeAnu0WLq4Q(488438), UpErHh5z3sWTeAnu0WLq4Q(101788), 1301);
                }
                return false;
            }

            private static bool HasWordSuffix(string s) {
                int length = s.Length;
                // Tests proper suffixes of 1 to length-1 characters; the whole string is not
                // tested.
                for (int i = 1; i < length; i++) {
                    string suffix = s.Substring(length - i);
                    if (ChineseWordSplitter.IsDictWord(suffix)) return true;
                }
                return false;
            }

            private static bool HasWordPrefix(string s) {
                int length = s.Length;
                // Tests proper prefixes of 1 to length-1 characters; the whole string is not
                // tested.
                for (int i = 1; i < length; i++) {
                    string prefix = s.Substring(0, i);
                    if (ChineseWordSplitter.IsDictWord(prefix)) return true;
                }
                return false;
            }

            private static bool HasLongerNewWord(string s, double n) {
                try {
                    // n is s's sentence count. A longer tracked key that begins or ends with s and
                    // was seen in more than one sentence blocks s when n divided by its count is
                    // below 1.5. With n = 4, a count of 3 gives 1.33 and blocks; a count of 2
                    // gives 2 and does not.
                    foreach (var item in _unSplitDict) {
                        string key = item.Key;
                        if (key != s && (key.StartsWith(s) || key.EndsWith(s)) && item.Value.Length > 1 && n / item.Value.Length < 1.5) {
                            return true;
                        }
                    }
                }
                catch (Exception e) {
                    if (e is OutOfMemoryException) {
                        RefreshUnSplitDict(true);
                    }
                    Log.Exception(e, UpErHh5z3sWTeAnu0WLq4Q(488486), UpErHh5z3sWTeAnu0WLq4Q(101788), 1347);
                }
                return false;
            }

            /// <summary>
            /// 按起始位置分组，每组只保留一项
            /// </summary>
            /// <param name="x"></param>
            /// <returns></returns>
            private static List<SplitInfo> PickShortestPerStart(List<SplitInfo> x) {
                // Groups items by start and keeps one per start. Output order follows the
                // dictionary's enumeration, not the input order.
                Dictionary<int, List<SplitInfo>> dict = new Dictionary<int, List<SplitInfo>>();
                foreach (SplitInfo item in x) {
                    int startIndex = item.StartIndex;
                    if (!dict.ContainsKey(startIndex)) dict[startIndex] = new List<SplitInfo>();
                    dict[startIndex].Add(item);
                }
                List<SplitInfo> result = new List<SplitInfo>();
                foreach (KeyValuePair<int, List<SplitInfo>> item in dict) {
                    if (item.Value.Count == 1) {
                        result.Add(item.Value[0]);
                    }
                    else {
                        result.Add(GetShortest(item.Value));
                    }

                }
                return result;
            }

            /// <summary>
            /// 在相同起始位置中，找到长度最短的匹配
            /// </summary>
            /// <param name="v"></param>
            /// <returns></returns>
            private static SplitInfo GetShortest(List<SplitInfo> v) {
                SplitInfo magicWord = v[0];
                for (int i = 1; i < v.Count; i++) {
                    // Strict less-than keeps the first of several equally short items.
                    if (v[i].Length < magicWord.Length) magicWord = v[i];
                }
                return magicWord;
            }

            /// <summary>
            /// 过滤掉被其他项包含的
            /// </summary>
            /// <param name="w"></param>
            /// <param name="others"></param>
            /// <returns></returns>
            private static bool IsContainedByOther(SplitInfo w, List<SplitInfo> others) {
                // Compares texts rather than positions, so an item elsewhere in the sentence whose
                // text contains w's text counts. Because SplitInfo compares by reference, a
                // separate object with the same span also matches.
                string key = w.Text;
                foreach (var item in others) {
                    if (!ReferenceEquals(item, w) && item.Text.Contains(key)) {//不是自己
                        return true;
                    }
                }
                return false;
            }

            private static List<SplitInfo> GetAllItems(List<List<SplitInfo>> x) {
                // The set removes only repeated references, which GroupArrays creates by sharing
                // prefix objects. Equal spans built separately stay as separate items.
                HashSet<SplitInfo> hsh = new HashSet<SplitInfo>();
                foreach (var item in x) {
                    hsh.xAddRange(item);
                }
                return hsh.ToList();
            }

            /// <summary>
            /// 是否存在一组首尾相接的左右重叠项
            /// </summary>
            /// <param name="w"></param>
            /// <param name="others"></param>
            /// <returns></returns>
            private static bool HasJoinedNeighbours(SplitInfo w, List<SplitInfo> others) {
                List<SplitInfo> left = GetLeftOverlaps(others, w);
                List<SplitInfo> right = GetRightOverlaps(others, w);
                // True when some item crossing w's start ends exactly where an item starting
                // inside w begins. For w at 2 with length 2, items (1,2) and (3,2) meet at 3 and
                // return true.
                if (left.Count == 0 || right.Count == 0) return false;
                else {
                    foreach (var item in left) {
                        foreach (var item2 in right) {
                            if (item.NextIndex == item2.StartIndex) return true;
                        }
                    }
                    return false;
                }
            }
            private static List<SplitInfo> GetRightOverlaps(List<SplitInfo> others, SplitInfo item) {
                List<SplitInfo> result = new List<SplitInfo>();
                foreach (var me in others) {
                    // Keeps items that start inside w after its first character. The break assumes
                    // others is sorted by StartIndex.
                    if (me.StartIndex >= item.NextIndex) break;
                    if (me.StartIndex > item.StartIndex) result.Add(me);

                }
                return result;
            }
            private static List<SplitInfo> GetLeftOverlaps(List<SplitInfo> others, SplitInfo item) {
                List<SplitInfo> result = new List<SplitInfo>();
                foreach (var me in others) {
                    // Keeps items that start before w and end after its start, that is, items
                    // crossing into it.
                    if (me.StartIndex >= item.StartIndex) break;
                    if (me.NextIndex > item.StartIndex) result.Add(me);
                }
                return result;
            }

            /// <summary>
            /// 取出所有非词的项
            /// </summary>
            /// <param name="x"></param>
            /// <returns></returns>
            private static List<SplitInfo> GetNotWordItems(List<List<SplitInfo>> x) {
                List<SplitInfo> notGroupWordsList = new List<SplitInfo>();
                foreach (List<SplitInfo> item in x) {
                    foreach (SplitInfo item2 in item) {
                        if (!item2.IsWord) {
                            notGroupWordsList.Add(item2);
                        }
                    }
                }
                // After the shortest gap per start is kept, only gaps of 1 to 4 characters remain,
                // which keeps the combination budgets in TryLoginNewWord non-negative.
                notGroupWordsList = PickShortestPerStart(notGroupWordsList);
                notGroupWordsList.RemoveAll(w => (w.Length < 1 || w.Length > 4));
                return notGroupWordsList;
            }
        }

        /// <summary>
        /// Helpers that rewrite the encrypted dictionary file on disk from fixed source paths.
        /// </summary>
        public class WordSetConstructor {
            /// <summary>
            /// 加密词汇文件并保存为词库
            /// </summary>
            public static void EncryptWordSetFile() {
                // Overwrites the live dictionary file with the encrypted text of a source file;
                // the running word set is not reloaded.
                string sourcePath = UpErHh5z3sWTeAnu0WLq4Q(488522);
                string path = PathEx.StartUpPathOfExe + UpErHh5z3sWTeAnu0WLq4Q(102000);
                string s = sourcePath.TryReadFile();
                s = Cypto.Crypto.Encrypt(s);
                FileEx.SaveToFile(path, s);
            }
            /// <summary>
            /// 追加词汇到词典
            /// </summary>
            public static void AppendWordsToDict() {
                string wordSet = UpErHh5z3sWTeAnu0WLq4Q(488654);

                string path = PathEx.StartUpPathOfExe + UpErHh5z3sWTeAnu0WLq4Q(102000);
                // Reads and decrypts the file the same way LoadPreDefinedChineseWords does, and
                // throws on an empty file.
                string s = path.TryReadFile();
                if (string.IsNullOrEmpty(s)) throw new Exception(UpErHh5z3sWTeAnu0WLq4Q(102014));
                s = Cypto.Crypto.Decrypt(s)[0];
                string[] strs = s.xSplitByLine(StringSplitOptions.RemoveEmptyEntries);
                var dict = HashSetEx.Create<string>(strs);
                int imp = 0;
                string[] wordArr = wordSet.xSplitByComma(StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in wordArr) {
                    string word = item.Trim();
                    // Words already in the live set, learned ones included, are skipped even when
                    // the file lacks them. New words go to both the file set and the live set, and
                    // imp counts them for the final message.
                    if (!ChineseWordSplitter.IsDictWord(word)) {
                        dict.Add(word);
                        ChineseWordSplitter._allWordSet.Add(word);
                        imp++;
                    }
                }
                // The whole set is joined by newlines, encrypted again and written back, replacing
                // the file.
                string s2 = dict.xToString(Environment.NewLine, true);
                s2 = Cypto.Crypto.Encrypt(s2);
                FileEx.SaveToFile(path, s2);
                Common.MsgBox.Show(string.Format(UpErHh5z3sWTeAnu0WLq4Q(488932), imp), null, null, null);
            }

            private static HashSet<string> ReadChineseLines(string path, int minLength, int maxLength) {
                HashSet<string> A = new HashSet<string>();
                // Keeps trimmed GB2312 lines that xIsChineseString accepts and whose length lies
                // in the inclusive range; duplicates collapse in the set.
                StreamReader sr = new StreamReader(path, Util.EncodingGb2312);
                while (!sr.EndOfStream) {
                    string abc = sr.ReadLine().Trim();
                    if (abc.xIsChineseString() && abc.Length >= minLength && abc.Length <= maxLength) {
                        A.Add(abc);
                    }
                }
                return A;
            }


            private static HashSet<string> ReadCommaSeparatedWords() {
                HashSet<string> A = new HashSet<string>();
                StreamReader sr = new StreamReader(UpErHh5z3sWTeAnu0WLq4Q(488950), Util.EncodingGb2312);
                while (!sr.EndOfStream) {
                    string abc = sr.ReadLine().Trim();
                    // Each line may hold several comma-separated entries. Each entry is trimmed
                    // and kept only if it is non-empty and Chinese.
                    string[] tAt = abc.xSplitByComma(StringSplitOptions.RemoveEmptyEntries);
                    foreach (var t in tAt) {
                        string t2 = t.Trim();
                        if (t2.Length > 0 && t2.xIsChineseString()) {
                            A.Add(t2);
                        }
                    }
                }
                return A;
            }
        }
    }
}
