/*
 * Turns one-, two- and three-level nested string lists into single strings by appending a fixed
 * separator after each non-empty item at each level, passes the result through ForAllApp for the
 * base64 form, and reverses the process when reading. Readers split on the separators, drop empty
 * pieces, log any failure and return what they had built so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EaseTalk.Robot.Rule.Importer.Legacy
{

    class StrFormater
    {
        #region 百宝
        /// <summary>
        /// Each level has its own separator, and every kept item is followed by one, so the joined
        /// text ends with a trailing separator that the readers' RemoveEmptyEntries discards.
        /// </summary>
        const string _1spliter = "#$%#%a1$!!";
        const string _2spliter = "%^@%$b2@^&&";
        const string _3spliter = "(*)*&c3*^^&";

        /// <summary>
        /// An inner list that joins to nothing is skipped entirely, so empty sublists do not
        /// survive a round trip. Example: [[[a]], [[]]] writes a, separator 1, separator 2,
        /// separator 3, and nothing for the second element.
        /// </summary>
        static string _3Split2String(List<List<List<string>>> a)
        {
            StringBuilder sb = new StringBuilder();
            foreach (List<List<string>> item in a)
            {
                string _s = _2Split2String(item);
                if (_s != "")
                {
                    sb.Append(_s);
                    sb.Append(_3spliter);
                }
            }
            return sb.ToString();
        }

        static string _2Split2String(List<List<string>> a)
        {
            StringBuilder sb = new StringBuilder();
            foreach (List<string> item in a)
            {
                string _s = _1Split2String(item);
                if (_s != "")
                {
                    sb.Append(_s);
                    sb.Append(_2spliter);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only exact empty strings are skipped here; whitespace-only and padded values are written
        /// as they are.
        /// </summary>
        static string _1Split2String(List<string> a)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string item in a)
            {
                if (item != "")
                {
                    sb.Append(item);
                    sb.Append(_1spliter);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits on the second separator, then each part on the first; values are trimmed and
        /// whitespace-only ones dropped, as are groups left empty. A null or failing input is
        /// logged and yields the groups collected before the failure.
        /// </summary>
        static List<List<string>> StrToList2(string txt)
        {
            List<List<string>> Dtls = new List<List<string>>();
            try
            {
                string[] arr = txt.Split(new string[] { _2spliter }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in arr)
                {
                    string[] arrx = item.Split(new string[] { _1spliter }, StringSplitOptions.RemoveEmptyEntries);
                    List<string> Vals = new List<string>();
                    for (int i = 0; i < arrx.Length; i++)
                    {
                        string v = arrx[i].Trim();
                        if (v != "") Vals.Add(v);
                    }
                    if (Vals.Count > 0) Dtls.Add(Vals);
                }
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex, "格式化字符串解析失败", "StrFormater#StrToList");
            }
            return Dtls;
        }

        #region API
        public static string List2st3_2base64str(List<List<List<string>>> a)
        {
            return ForAllApp.Convert2B64String(_3Split2String(a));
        }
        public static string List2st_2_2base64str(List<List<string>> a)
        {
            return ForAllApp.Convert2B64String(_2Split2String(a));
        }
        public static string List2str_1_2base64str(List<string> a)
        {
            return ForAllApp.Convert2B64String(_1Split2String(a));
        }

        /// <summary>
        /// A failed conversion from base64 is logged and leaves the empty list.
        /// </summary>
        public static List<List<string>> B64StrToList2(string b64)
        {
            List<List<string>> a = new List<List<string>>();
            try
            {
                string _b = ForAllApp.ConvertFromB64String(b64);
                a = StrToList2(_b);
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex, "格式化对象解析base64失败", "StrFormater#StrToList");
            }
            return a;
        }
        public static List<List<List<string>>> B64StrToList3(string b64)
        {
            List<List<List<string>>> a = new List<List<List<string>>>();
            try
            {
                string _b = ForAllApp.ConvertFromB64String(b64);
                // Splits on the third separator first and hands each part to StrToList2, keeping
                // only parts that yield at least one group.
                string[] arr = _b.Split(new string[] { _3spliter }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in arr)
                {
                    List<List<string>> _ll = StrToList2(item);
                    if (_ll.Count > 0) a.Add(_ll);
                }
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex, "格式化对象解析base64失败", "StrFormater#StrToList");
            }
            return a;
        }
        public static List<string> B64StrToList(String ab64)
        {
            List<string> a = new List<string>();
            try
            {
                string _b = ForAllApp.ConvertFromB64String(ab64);
                // Unlike StrToList2, this reader does not trim, so whitespace-only and padded
                // values come back unchanged; only empty pieces between separators are dropped.
                var arr = _b.Split(new string[] { _1spliter }, StringSplitOptions.RemoveEmptyEntries);
                a.AddRange(arr);
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex, "格式化对象解析base64失败", "StrFormater#StrToList");
            }
            return a;
        }
        #endregion

        #endregion

    }
}
