/*
 * Names, parses and displays the zip part files that hold locked backups of shared phrases.
 * PartFnHelper.CreatePartFn writes the v2 name from the seller, time, phrase count and md5.
 * ParseMD5 reads the md5 back, which ServerLockState.GetMd5 relies on, and CreateShowString splits
 * a name of either form into a readable line. FileDownloaderFnHelper packs a download task's
 * seller, server part name, lock state and seller pub main into one serialized string, and unpacks
 * it again.
 */
using System;
using System.Linq;

using ErenLib;
using ErenLib.Net;
using ErenLib.Extensions;

namespace EaseTalkClientServerShare
{
    namespace ShortcutLockShare
    {
        public class ServerLockState
        {
            public bool IsLocked;
            public string PartFn;
            public object Tag;//用于特殊情景，如，用户的main被更改时，tag保存的是用户的旧main。

            public string GetMd5()
            {
                // A null or empty PartFn yields an empty md5 rather than null.
                return ShortcutLockShare.PartFnHelper.ParseMD5(PartFn);
            }
        }

        /// <summary>
        /// 1. v2版以前，partfn形式为：1-卖家名-20年3月4号3时8分39秒-137条-ee885f1c2e6ab9b0dd2eefb09d4c4a57.zip
        ///  要求所有的<-这些符号不能直接出现在fn中。否则在解析时，会解析错误。
        ///  因为使用的是最后出现的<-目的是方便将split为几部分，最后进行解析，而不必每次都进行寻找。
        /// 2. v2版：v2-{0}-{1}-{2}条-{3}.zip
        ///  partfn可以随意命名。只要不是非法字符即可。com端完全可以修改。
        /// </summary>
        public static class PartFnHelper
        {
            /// <summary>
            /// Only the v2 form starts with this head; CreateShowString uses it to tell the two
            /// forms apart.
            /// </summary>
            const string _v2Init = "v2-";

            /// <summary>
            /// Joins the seller and the part file name in the command that sends a locked pack to
            /// the shop's clients; as the note above says, no part of a name may hold it.
            /// </summary>
            public const string CSTSEP = "<-";

            public static string CreatePartFn(string seller, 
                DateTime time, int n, string md5)
            {
                // The time comes from xToString2, and the count sits right before "条-", the marker
                // that ParseMD5 and CreateShowString search for.
                string fn = string.Format(_v2Init + "{0}-{1}-{2}条-{3}.zip", 
                    seller, time.xToString2(), n, md5);

                fn = fn.xToFilename();

                return fn;
            }
            
            public static string ParseMD5(string fn)
            {
                string md5 = "";

                if (!string.IsNullOrEmpty(fn))
                {
                    string name = System.IO.Path.GetFileNameWithoutExtension(fn);
                    //这个是旧规则：一定是最后的两个<-符号是有用的
                    int ifr = name.LastIndexOf("条-");

                    // Both name forms put the md5 right after the last "条-", so
                    // "v2-s-T-46条-abc.zip" yields "abc".
                    md5 = name.Substring(ifr + 2);
                }

                return md5;
            }
            
            /// <summary>
            /// Runs CreateShowString on a fixed old-form name, so it goes through the branch
            /// without the v2- head.
            /// </summary>
            public static string Test()
            {
                string fn = "1-20年11月5日9时59分40秒-46条-f2b395d7a8bcddf2c430a979247e201f.zip";
                string sellerName = "dorvolor";

                DateTime create;

                return CreateShowString(fn, sellerName, out create);
            }

            /// <summary>
            /// Peels fields off the right end of the name: the md5 after the last "条-", then the
            /// count after the last "-", then the time after the next "-". Whatever is left decides
            /// which form the name has.
            /// </summary>
            public static string CreateShowString(string fn, string sellerMain , out DateTime create)
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(fn).Trim();
                int ifr = name.LastIndexOf("条-");

                string md5 = name.Substring(ifr + 2);

                string right = name.Substring(0, ifr);

                ifr = right.LastIndexOf("-");

                // A count that is not a number makes Convert.ToInt32 throw.
                int n = Convert.ToInt32(right.Substring(ifr + 1));

                right = right.Substring(0, ifr);

                ifr = right.LastIndexOf("-");

                string time = right.Substring(ifr + 1);
                // The stored time lacks the century digits, so "20" is put in front before
                // Convert.ToDateTime parses it.
                create = Convert.ToDateTime("20" + time);

                string seller;
                // Here right still ends in "-time" and ifr points at that dash, so for "v2-shop-T"
                // the substring from index 3 with length ifr-3 gives "shop". Math.Max keeps the
                // length non-negative.
                if (right.StartsWith(_v2Init))
                {
                    //去掉头部
                    seller = right.Substring(_v2Init.Length, Math.Max(0, ifr - _v2Init.Length));
                }
                else
                {
                    //旧头部约定
                    seller = sellerMain;
                    // In the older form, anything before the time is joined to sellerMain with
                    // ":". For the example above this gives "dorvolor:1".
                    if (ifr > 0)
                    {
                        right = right.Substring(0, ifr);
                        seller = sellerMain + ":" + right;
                    }
                }

                // The line shows the time as stored in the name, not the parsed create value.
                var s = string.Format("【{0}】在【{1}】的锁定备份，含【{2}】条公用短语。md5={3}。", seller, time, n, md5);

                return s;
            }
        }

        /// <summary>
        /// 用来生成下载文件任务中所需的的PartFN相关数据的C#类
        /// </summary>
        public static class FileDownloaderFnHelper
        {
            public class Data
            {
                public string Seller;
                public string ServerPartFn;

                /// <summary>
                /// 1. 如果=null则无所谓是否is locked，基本上就是插入短语相关的情景。
                /// 2. 插入短语属于快捷簿的窗口是不用的去维护这个IsLocked状态的。
                /// 因为在打开快捷簿的时候，就可以判断是否加锁，从而传递给短语窗口。
                /// 不过，这是为了编辑短语窗口而设计的变量。以实现当场计算出isLocked变量在快捷簿中保持一致
                /// 但是短语窗口可以直接使用，而无需重新计算。
                /// 的需求
                /// 3. 如果是编辑状态的短语窗口，那么需要设置这个IsLocked状态。而且，还会记住
                /// context.IsLocked即目前的锁定状态。在区分是用户主动解锁还是因为时间过长解锁的区别。
                /// 记住用户主动解锁不去下载，而因为时间过长则需要去重新下载。
                /// </summary>
                public bool? IsLocked;

                /// <summary>
                /// 传递解锁的seller pub main。仅判断过短语在解锁前就差异了才有效。
                /// 
                /// 如果==null表示没有发现差异，此时的锁文件会把seller主短语自动覆盖到服务端，
                /// 导致团队很容易混乱。
                /// 
                /// 说mian不一样==null只是程序上的设计。业务上的要求是：
                /// 用户主动退出时sellerPubMain必须是seller的pubMain，发现不一样可能是pubmain改变过了，
                /// 就需要先从新下载最新的用于编辑。
                /// 但是，在主动下载（引用）时，可能仅想下载某个sellerPubMain的锁定文件信息，此时不一样是很正常的事情，
                /// tag使用来做外部特殊处理的，如，取消主动取锁时，下载与小锁内seller不一致，的服务器端。
                /// </summary>
                public object Tag;
            }

            /// <summary>
            /// sellerPubMain travels in Data.Tag; the string is meant to be read back only by
            /// ParsePartFnParam, which expects this same Data shape.
            /// </summary>
            public static string CreatePartFnParam(string seller, 
                string serverPartFn, bool? isLocked, string sellerPubMain)
            {
                Data d = new Data()
                {
                    Seller = seller,
                    ServerPartFn = serverPartFn,
                    IsLocked = isLocked,
                    Tag = sellerPubMain,
                };

                return Util.SerializeNoTypeName(d);
            }

            public static Data ParsePartFnParam(string pp)
            {
                // Gives back the Data packed by CreatePartFnParam, with the seller pub main in
                // Tag.
                return Util.DeserializeNoTypeName<Data>(pp);
            }
        }      
    }
}
