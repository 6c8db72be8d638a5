/*
 * Imports shortcut phrases from a CSV file whose first three rows form a header: a marker cell, an
 * account cell (returned as importDbAccount or the company id), and a fixed six-column title row.
 * Each later row is one answer whose first column holds a backslash-separated catalog path.
 * ReadNodesFromFile turns the rows into a flat, ordered list of catalog and answer nodes with
 * levels. It compares each title with the previous non-empty one, so catalogs are emitted only
 * where the path changes. DirectCreateTree instead builds a tree by finding or creating catalog
 * nodes along each path, then drops duplicate answers within each sibling list.
 */
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    internal partial class EaseTalkShortcutImporterV3 : Importer
    {
        /// <summary>
        /// Passes true and false to the base constructor whatever the caller supplies, and keeps
        /// isSyn and isSilent in this class's own fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EaseTalkShortcutImporterV3(string filename, bool needInsert, string fontFamily, bool isSyn, bool isSilent) 
            : base(filename, needInsert, fontFamily, true, false)
        {
            this._isSyn = isSyn;
            _isSilent = isSilent;
        }

        /// <summary>
        /// Checks a single cell against the marker text that IsFileFormatOk also expects in the
        /// first cell of the first row.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool isFileFormatOk(string nStr)
        {
            return nStr == "EaseTalk快捷短语导入";
        }

        /// <summary>
        /// Reads the first three CSV rows and returns the first cell of the second row, which is
        /// the same cell ReadNodesFromFile and DirectCreateTree take as the account. Returns null
        /// when the header check fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetImportCompanyId(string filename)
        {
            string result = null;
            var tmplist = CsvFileHelper.ReadCsvFile(filename, 3);
            if (IsFileFormatOk(tmplist))
            {
                result = tmplist[1][0];
            }
            return result;
        }
        /// <summary>
        /// Validates the marker cell and the title row joined without escaping. If the rows are
        /// missing or too short, the indexing throws; the exception is logged together with the
        /// header rules, and false is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsFileFormatOk(List<List<string>> tmplist)
        {
            bool result = false;
            try
            {
                result = tmplist[0][0] == "EaseTalk快捷短语导入"
                    &&
                    tmplist[2].xToCsvStringWithoutEscape() == "专有标题,专有代码,专有问题,专有答案,图片名,唯一标识";
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "解析导入表格",
                    @"表头要求，文件的第1行，第1个数据必须是'EaseTalk快捷短语导入'
表头要求，文件的第3行，第1-6个数据分别必须是 专有标题 专有代码 专有问题 专有答案 图片名 唯一标识");
            }
            return result;
        }
        /// <summary>
        /// Requires that exactly three rows be read, so a file holding only the header lines, or
        /// fewer, fails here before the marker and title checks are made.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void AssertFileFormatOk()
        {
            var tmplist = CsvFileHelper.ReadCsvFile(this._filename, 3);
            Util.Assert(tmplist.Count == 3 && IsFileFormatOk(tmplist), "", "请检查导入表格是否符合要求", @"表头要求，文件的第1行，第1个数据必须是'EaseTalk快捷短语导入'
表头要求，文件的第3行，第1-6个数据分别必须是 专有标题 专有代码 专有问题 专有答案 图片名 唯一标识");
        }

        /// <summary>
        /// Builds a flat list in file order. Catalog nodes come right before the first answer under
        /// them, and each node's Level gives its depth, with answers one level below their catalog.
        /// Data starts at the fourth row (index 3), because rows 0 to 2 are the header.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override List<Node> ReadNodesFromFile(List<List<string>> dlist, out string importDbAccount)
        {
            importDbAccount = dlist[1][0];
            List<Node> lnode = new List<Node>();
            string lastTitle = null;
            for (int n = 3; n < dlist.Count; n++)
            {
                List<string> di = dlist[n];
                // Each data row needs at least title, code and question. It is then padded to five
                // cells, so di[3] and di[4] can be read safely; the sixth cell, the id, stays
                // optional.
                Util.Assert(di.Count >= 3, "", "Excel格式不对", @"表头要求，文件的第1行，第1个数据必须是'EaseTalk快捷短语导入'
表头要求，文件的第3行，第1-6个数据分别必须是 专有标题 专有代码 专有问题 专有答案 图片名 唯一标识");
                while (di.Count < 5)
                {
                    di.Add("");
                }
                string strEaseTalk = di[0].Trim();
                int level = 1;
                // A row with a blank title becomes a level 1 answer. lastTitle is left untouched,
                // so the next titled row is still compared with the last non-blank title.
                if (!string.IsNullOrEmpty(strEaseTalk))
                {
                    // The same title as the previous row adds no catalog nodes; only the level is
                    // recomputed from the title.
                    if (strEaseTalk != lastTitle)
                    {
                        var lastSegments = isNotBlank(lastTitle);
                        var segments = isNotBlank(strEaseTalk);
                        level = segments.Length + 1;
                        // ExportFullPath gets the whole path for the first titled row or for a
                        // sibling branch. When the new path extends the last one, it gets only the
                        // extra segments. Moving up to an ancestor of the last path calls it for
                        // nothing.
                        if (string.IsNullOrEmpty(lastTitle))
                        {
                            ExportFullPath(segments);
                        }
                        else if (!IsChild(segments, lastSegments))
                        {
                            if (IsChild(lastSegments, segments))
                            {
                                // Example: last "A\B", current "A\B\C\D" gives addedSegments
                                // ["C","D"].
                                string[] addedSegments = segments.Skip(lastSegments.Length).Take(segments.Length - lastSegments.Length).ToArray();
                                ExportFullPath(addedSegments);
                            }
                            else
                            {
                                ExportFullPath(segments);
                            }
                        }
                        // Catalogs are emitted unless the new title is a strict ancestor of the
                        // last one, since an ancestor's catalogs were already emitted. Example:
                        // last "A\B", current "A" gives no catalogs and level 2. The IsNullOrEmpty
                        // test short-circuits, so IsChild never receives a null lastTitle.
                        if (string.IsNullOrEmpty(lastTitle) || !IsChild(strEaseTalk, lastTitle))
                        {
                            // The second space-separated part of the image-name cell becomes the
                            // Id of the deepest catalog created here.
                            level = cacheEaseTalk(strEaseTalk, lnode, LastPart(di[4]), lastTitle);
                        }
                        else
                        {
                            level = getLevel(strEaseTalk);
                        }
                        lastTitle = strEaseTalk;
                    }
                    else
                    {
                        level = getLevel(strEaseTalk);
                    }
                }

                lnode.Add(new Node()
                {
                    Level = level,
                    IsCatalog = false,
                    Code = di[1],
                    Question = di[2],
                    Answer = di[3],
                    ImageName = di.Count >= 5 && !string.IsNullOrEmpty(di[4]) ? di[4] : null,
                    Id = di.Count > 5 ? getItemId(di[5]) : ""
                });
            }

            return lnode;
        }
        /// <summary>
        /// Builds the tree directly. Each row's answer is placed under its catalog path, and those
        /// catalogs are found or created on demand, so rows with the same path share catalog nodes
        /// even when they are not adjacent. A blank title puts the answer under the root.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ErenLib.Collection.SimpleTree<Node> DirectCreateTree(List<List<string>> dlist)
        {
            string importDbAccount = dlist[1][0];
            ErenLib.Collection.SimpleTree<Node> filedatatree = new ErenLib.Collection.SimpleTree<Node>();
            for (int n = 3; n < dlist.Count; n++)
            {
                List<string> template = dlist[n];
                Util.Assert(template.Count >= 3, "", "Excel中的话术行数异常", @"表头要求，文件的第1行，第1个数据必须是'EaseTalk快捷短语导入'
表头要求，文件的第3行，第1-6个数据分别必须是 专有标题 专有代码 专有问题 专有答案 图片名 唯一标识");
                while (template.Count < 5)
                {
                    template.Add("");
                }
                string ShortCut = template[0].Trim();
                string[] dirarr = isNotBlank(ShortCut);
                var Answer = new Node()
                {
                    Level = dirarr.Length + 1,
                    IsCatalog = false,

                    Code = template[1],
                    Question = template[2],
                    Answer = template[3],
                    ImageName = template.Count >= 5 && !string.IsNullOrEmpty(template[4]) ? template[4] : null,
                    Id = template.Count > 5 ? getItemId(template[5]) : ""
                };

                // AdjustCode runs on the answer before the answer is inserted, so the duplicate
                // check later sees the adjusted Code.
                AdjustCode(Answer);
                var settingsnode = new ErenLib.Collection.SimpleTreeNode<Node>(Answer);
                this.ExportSetting(settingsnode, dirarr, filedatatree);
            }
            // Removes duplicate answers only after every row is inserted, so the first occurrence
            // in file order is the one kept.
            CleanDpl(filedatatree);
            return filedatatree;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CleanDpl(ErenLib.Collection.SimpleTree<Node> stree)
        {
            int num = CleanDpl(stree.Root.Children);
            Log.Info(string.Format("去重{0}s项重复话术", num));
        }
        /// <summary>
        /// Each sibling list gets its own key set, so the same answer under two different catalogs
        /// is kept in both. Catalog nodes are never removed here; the method recurses into them and
        /// adds their removal counts to its own.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int CleanDpl(List<ErenLib.Collection.SimpleTreeNode<Node>> lnode)
        {
            int num = 0;
            HashSet<string> keys = new HashSet<string>();
            for(int n = 0; n < lnode.Count; n++)
            {
                var itm = lnode[n];
                if (itm.Data.IsCatalog)
                {
                    num += CleanDpl(itm.Children);
                    continue;
                }

                string hashkey = GetDplHashKey(itm.Data);
                if (keys.Contains(hashkey))
                {
                    // After RemoveAt, the next item shifts into index n, and n-- makes the loop
                    // look at that index again. Example: keys [x, x, x] leaves [x] and returns 2.
                    lnode.RemoveAt(n);
                    num++;
                    n--;
                }
                else
                {
                    keys.Add(hashkey);
                }


            }
            return num;
        }
        /// <summary>
        /// Joins Answer, Code, ImageName, IsCatalog and Question with a long separator constant, so
        /// values that differ only in where one field ends and the next begins, such as "ab"+"c"
        /// and "a"+"bc", give different keys.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetDplHashKey(Node answer)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(answer.Answer);
            sb.Append("{E7641DFE-BEE4-450B-861A-191FFE7A97CC}");
            sb.Append(answer.Code);
            sb.Append("{E7641DFE-BEE4-450B-861A-191FFE7A97CC}");
            sb.Append(answer.ImageName);
            sb.Append("{E7641DFE-BEE4-450B-861A-191FFE7A97CC}");
            sb.Append(answer.IsCatalog);
            sb.Append("{E7641DFE-BEE4-450B-861A-191FFE7A97CC}");
            sb.Append(answer.Question);
            return sb.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExportSetting(ErenLib.Collection.SimpleTreeNode<Node> answer, string[] dirarr, ErenLib.Collection.SimpleTree<Node> stree)
        {
            ErenLib.Collection.SimpleTreeNode<Node> parentNode = null;
            // Catalog nodes along dirarr are created before IsWrongAnswer is checked. A row with
            // an empty answer can therefore still leave an empty catalog in the tree.
            if (dirarr == null || dirarr.Length == 0)
            {
                parentNode = stree.Root;
            }
            else
            {
                parentNode = FindSettingParentNode(stree.Root.Children, dirarr, 1);
            }

            if (!IsWrongAnswer(answer))
                parentNode.Children.Add(answer);
        }
        /// <summary>
        /// 过滤答案为空的话术
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsWrongAnswer(ErenLib.Collection.SimpleTreeNode<Node> answer)
        {
            bool result = !answer.Data.IsCatalog && string.IsNullOrEmpty(answer.Data.Answer);

            return result;
        }



        /// <summary>
        /// dirarr must hold at least one element. The method resolves the first segment at the
        /// given level, then recurses on the remaining segments inside that node's children, one
        /// level deeper each time. Example: ["A","B"] gives catalog A at level 1, then catalog B at
        /// level 2 under A, and B is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ErenLib.Collection.SimpleTreeNode<Node> FindSettingParentNode(List<ErenLib.Collection.SimpleTreeNode<Node>> childList, string[] dirarr, int level)
        {
            ErenLib.Collection.SimpleTreeNode<Node> result = FindSettingParentNodeImpl(childList, dirarr[0], level);
            if (dirarr.Length > 1)
            {
                dirarr = dirarr.Skip(1).Take(dirarr.Length - 1).ToArray();
                level += 1;
                result = FindSettingParentNode(result.Children, dirarr, level);
            }
            return result;
        }

        /// <summary>
        /// A catalog stores its folder name in Answer, so the lookup matches Answer against dir and
        /// ignores non-catalog nodes with the same text. When no catalog matches, a new one is
        /// appended to childList.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ErenLib.Collection.SimpleTreeNode<Node> FindSettingParentNodeImpl(List<ErenLib.Collection.SimpleTreeNode<Node>> childList, string dir, int level)
        {
            ErenLib.Collection.SimpleTreeNode<Node> childNode = null;
            foreach (var i in childList)
            {
                if (i.Data.IsCatalog && i.Data.Answer == dir)
                {
                    childNode = i;
                    break;
                }
            }
            if (childNode == null)
            {
                Node ny = new Node()
                {
                    Level = level,
                    IsCatalog = true,
                    Code = "",
                    Answer = dir,
                    ImageName = null,
                    Id = ""
                };
                childNode = new ErenLib.Collection.SimpleTreeNode<Node>(ny);
                childList.Add(childNode);
            }

            return childNode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryCalcCommonParentPath(string[] path2, string[] path1, out string[] commonPath)
        {
            bool result = false;
            commonPath = null;
            return result;
        }

        /// <summary>
        /// This is true when v is a non-empty strict prefix of path. An equal or empty path is
        /// not a child.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsChild(string[] v, string[] path)
        {
            bool result = false;
            if (v.Length != 0 && v.Length < path.Length)
            {
                result = true;
                for (int i = 0; i < v.Length; i++)
                {
                    if (v[i] != path[i])
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The level an answer gets under this title is the segment count plus one. Example: "A\B"
        /// gives 3, and an empty title gives 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int getLevel(string strgj)
        {
            int level = 1;
            if (!string.IsNullOrEmpty(strgj))
            {
                var segments = isNotBlank(strgj);
                level = segments.Length + 1;
            }
            return level;
        }

        /// <summary>
        /// True when v's segments form a non-empty strict prefix of lastTitle's segments. The raw
        /// StartsWith test is checked first, and the segment comparison then keeps "A" from
        /// matching "AB". lastTitle must be non-null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsChild(string v, string lastTitle)
        {
            bool result = false;
            if (lastTitle.StartsWith(v))
            {
                var lastSegments = isNotBlank(lastTitle);
                var segments = isNotBlank(v);
                if (segments.Length != 0 && segments.Length < lastSegments.Length)
                {
                    result = true;
                    for (int i = 0; i < segments.Length; i++)
                    {
                        if (segments[i] != lastSegments[i])
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike ReadNodesFromFile, this version tracks every title and catalog prefix seen so
        /// far, not just the previous row. A catalog is therefore emitted once even when its rows
        /// are scattered through the file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected List<Node> ReadNodesFromFile2(List<List<string>> dlist, out string importDbAccount)
        {
            importDbAccount = dlist[1][0];

            List<Node> lnode = new List<Node>();

            Dictionary<string, int> cacheEaseTalk = new Dictionary<string, int>();
            HashSet<string> cacheCatalog = new HashSet<string>();
            
            for (int n = 3; n < dlist.Count; n++)
            {
                List<string> di = dlist[n];
                Util.Assert(di.Count >= 3, "", "Excel格式不对", @"表头要求，文件的第1行，第1个数据必须是'EaseTalk快捷短语导入'
表头要求，文件的第3行，第1-6个数据分别必须是 专有标题 专有代码 专有问题 专有答案 图片名 唯一标识");
                while (di.Count < 5)
                {
                    di.Add("");
                }
                string strgj = di[0].Trim();
                int level = 1;
                if (!string.IsNullOrEmpty(strgj) && !cacheEaseTalk.ContainsKey(strgj))
                {
                    cacheEaseTalk2(strgj, lnode, cacheEaseTalk, LastPart(di[4]), cacheCatalog);
                }
                // Titles that are blank, or that split into no segments, are never cached, so
                // those rows keep level 1.
                if (cacheEaseTalk.ContainsKey(strgj))
                    level = cacheEaseTalk[strgj];

                lnode.Add(new Node()
                {
                    Level = level,
                    IsCatalog = false,
                    Code = di[1],
                    Question = di[2],
                    Answer = di[3],
                    ImageName = di.Count >= 5 && !string.IsNullOrEmpty(di[4]) ? di[4] : null,
                    Id = di.Count > 5 ? getItemId(di[5]) : ""
                });
            }

            return lnode;
        }
        /// <summary>
        /// Returns element 0 of what xSplitBySpace gives for the id cell, or "" when that array is
        /// empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string getItemId(string v)
        {
            string r = "";
            var arr = v.xSplitBySpace(StringSplitOptions.None);
            if (arr.Length != 0)
            {
                r = arr[0];
            }

            return r;
        }

        /// <summary>
        /// Returns element 1 of what xSplitBySpace gives, or "" when there are fewer than two
        /// elements. Example: a cell with a single part yields "".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string LastPart(string v)
        {
            string r = "";
            var arr = v.xSplitBySpace(StringSplitOptions.None);
            if (arr.Length > 1)
            {
                r = arr[1];
            }
            return r;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void cacheEaseTalk(string t1, List<Node> lnode, Dictionary<string, int> cacheEaseTalk, string id)
        {
            var segments = t1.Split(new string[] { "\\\\", "\\" }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length != 0)
            {
                int index = 0;
                foreach (var segment in segments)
                {
                    index++;
                    if (!cacheEaseTalk.ContainsKey(segment))
                    {
                        Node ny = new Node()
                        {
                            Level = index,
                            IsCatalog = true,
                            Code = "",
                            Answer = segment,
                            ImageName = null,
                            Id = index == segments.Length ? id : ""
                        };
                        lnode.Add(ny);
                        cacheEaseTalk[t1] = segments.Length + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Splits on both a double and a single backslash and drops empty pieces. Example: "A\\B\C"
        /// gives ["A","B","C"]. A null or empty input gives an empty array, never null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string[] isNotBlank(string v)
        {
            if (string.IsNullOrEmpty(v))
            {
                return new string[0];
            }
            else
            {
                return v.Split(new string[] { "\\\\", "\\" }, StringSplitOptions.RemoveEmptyEntries);
            }

        }

        /// <summary>
        /// The cache records the title's answer level before the loop. Each prefix of the path is
        /// recorded in cacheCatalog once it is emitted, so "A\B" and later "A\C" share the single
        /// catalog node A. Segments that trim to blank are skipped, but they still advance index.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void cacheEaseTalk2(string t1, List<Node> lnode, Dictionary<string, int> cacheEaseTalk, string id, HashSet<string> cacheCatalog)
        {
            string[] segments = isNotBlank(t1);

            if (segments.Length != 0)
            {
                cacheEaseTalk[t1] = segments.Length + 1;
                int index = 0;
                foreach (var rawSegment in segments ?? new string[] { })
                {
                    string segment = rawSegment.Trim();
                    index++;
                    string pathSoFar = segments.Take(index).xToString("", true);
                    if (segment != "" && !cacheCatalog.Contains(pathSoFar))
                    {
                        Node ny = new Node()
                        {
                            Level = index,
                            IsCatalog = true,
                            Code = "",
                            Answer = segment,
                            ImageName = null,
                            Id = index == segments.Length ? id : ""
                        };
                        lnode.Add(ny);
                        cacheCatalog.Add(pathSoFar);
                    }
                }
            }
        }

        /// <summary>
        /// 级联子目录
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int cacheEaseTalk(string strgj, List<Node> lnode, string id, string t1)
        {
            string[] segmentArray = isNotBlank(strgj);
            List<string> segments = segmentArray == null ? new List<string>() : segmentArray.ToList();
            if (segments.Count > 0)
            {
                List<string> lastSegments = t1 == null ? new List<string>() : isNotBlank(t1).ToList();
                int start = FromBeginEqualCount(segments, lastSegments);
                foreach (var rawSegment in segments.Skip(start))
                {
                    string segment = rawSegment.Trim();
                    // start is incremented before use, so each emitted node's Level equals its
                    // 1-based position in the full path. A segment that trims to blank emits
                    // nothing but still takes up a level.
                    start++;
                    if (segment != "")
                    {
                        Node ny = new Node()
                        {
                            Level = start,
                            IsCatalog = true,
                            Code = "",
                            Answer = segment,
                            ImageName = null,
                            Id = start == segments.Count ? id : ""
                        };
                        lnode.Add(ny);
                    }
                }
            }
            return segments.Count + 1;
        }

        /// <summary>
        /// Counts how many leading elements of segments and lastSegments are equal, stopping at the
        /// first mismatch or at the end of the shorter list. Example: [A,B,C] and [A,X] give 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int FromBeginEqualCount(List<string> segments, List<string> lastSegments)
        {
            int same = 0;
            for (int i = 0; i < lastSegments.Count && i < segments.Count; i++)
            {
                var d = lastSegments[i];
                if (segments[i] == d)
                {
                    same++;
                }
                else
                {
                    break;
                }
            }
            if (same > 0)
            {
                segments = segments.Skip(same).Take(segments.Count - same).ToList();
            }

            return same;
        }

    }
}
