/*
 * Downloads carrier lists and carriage prices for pairs of areas through LogisticsPartnersGet,
 * saves them into two XML-backed dictionaries, and answers lookups from those caches. DownData
 * runs two passes. The first covers every ordered pair of provinces, keyed
 * "sourceState_targetState". The second runs from an empty source id to every area, keyed by
 * target area id. Both passes share one throttle: each DownLoader runs a retrying background
 * thread, CreateThread starts loaders up to _maxThread, and RecycleThread polls them, moving
 * results into a dictionary and failures into _failArea. GetLogisPartner intersects the area lists
 * of two areas and copies carriage from the province cache onto the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using EaseTalk.Common;
using EaseTalk.TopApi.Logis;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.FileSerializer;
using ErenLib.Wpf.Extensions;
using Top.Api.Domain;

namespace EaseTalk.AssistWindow.Widget.Right.Logis.Data
{
    /// <summary>
    /// 从获取的所有地区集合中，一对一的分别调用 taobao.logistics.partner.get方法
    /// 获取所有物流公司 运费信息，序列化存储到本地
    /// 从淘宝服务器拉取所有物流信息和运费，并序列号存储到本地，为物流模块提供数据。
    /// </summary>
    class LogisticsPartnerHelper
    {
        /// <summary>
        /// Province-pair cache saved to StateCarriage.xml; keys come from GetSourceTargetIdKey, and
        /// each value lists the carriers with carriage for that pair.
        /// </summary>
        static SeriableObject<Dictionary<string, List<LogisticsPartner>>> _soCarriage;
        /// <summary>
        /// Area cache saved to StateDistrict.xml; keys are target area ids as strings, filled by
        /// DownAndSerialize from an empty source id.
        /// </summary>
        static SeriableObject<Dictionary<string, List<LogisticsPartner>>> _soDistrict;
        private static bool _isInitOk = false;

        static LogisticsPartnerHelper()
        {
            _isInitOk = false;
            // If creation throws, the error is only logged and a field may stay null, so later
            // reads of Data throw; GetLogisPartner, GetPartners and DownData catch such
            // exceptions.
            try
            {
                _soCarriage = new SeriableObject<Dictionary<string, List<LogisticsPartner>>>(GetCarriageFileName(), ()=> new Dictionary<string, List<LogisticsPartner>>(), false, false, true);
                _soDistrict = new SeriableObject<Dictionary<string, List<LogisticsPartner>>>(GetDistrictFileName(), ()=> new Dictionary<string, List<LogisticsPartner>>(), false, false, true);
                _isInitOk = true;
            }
            catch (Exception e)
            {
                Log.Error("LogisticsPartnerHelper（构造函数）出错。  " + e.ToString());
            }
        }

        /// <summary>
        /// Looks up carriers between two fixed area codes and discards the result.
        /// </summary>
        public static void Test()
        {
            GetLogisPartner(110101, 350211);
        }
        
        /// <summary>
        /// 获取快递公司信息和运费
        /// </summary>
        /// <param name="scode"></param>
        /// <param name="rcode"></param>
        /// <returns></returns>
        public static List<LogisticsPartner> GetLogisPartner(long scode, long rcode)
        {
            // Starts empty so that a failure inside GetPartners still returns a list; if
            // FillCarriage throws, for example when the province pair has no carriage key, the
            // partners already found come back without carriage.
            var l = new List<LogisticsPartner>();
            var s = scode.ToString();
            var r = rcode.ToString();
            try
            {
                l = GetPartners(s, r);
                FillCarriage(l, scode, rcode);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("按源地编码[{0}]-目标地编码[{1}]，获取快递信息出错。  {2}", s, r, e.Message));
            }
            return l;
        }

        /// <summary>
        /// 下载地区数据
        /// </summary>
        /// <param name="sellerMain"></param>
        public static void DownData(string sellerMain)
        {
            try
            {
                // The province pass runs first; an exception there skips the district pass, and
                // only the exception message is shown.
                ProvinceCarriageDownAndSerialize(sellerMain);
                DistrictDownAndSerialize(sellerMain);
                System.Windows.MessageBox.Show("数据下载成功。");
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        public static void DownArea(string sellerMain)
        {
            // The raw text is handed to the xShowStringWithNotePad extension; nothing is stored.
            string s = AreasGet.GetAreas(sellerMain);
            s.xShowStringWithNotePad();
        }

        /// <summary>
        /// 下载全部省的地区数据
        /// </summary>
        private static void ProvinceCarriageDownAndSerialize(string sellerMain)
        {
            //查询全部省level=1的地区
            List<Area> areas = AreaMgr.GetFirstAreaOfProvinces();
   
            //向服务器请求数据，并反序列化
            var alldict = new Dictionary<string, List<LogisticsPartner>>();

            int idx = 0;
            var allCount = 0;
            foreach (Area a in areas)
            {
                // Downloads from a to every province in parallel; the returned dictionary is keyed
                // by target area id.
                var partnerdict = DownCarrage(a, areas, sellerMain );

                allCount += partnerdict.Count;
                foreach (KeyValuePair<string, List<LogisticsPartner>> pair in partnerdict)
                {
                    // Both ids are reduced to state ids; Add throws if two pairs reduce to the
                    // same key, which aborts the pass before anything is saved.
                    var kStr = GetSourceTargetIdKey(a.Id, Convert.ToInt64( pair.Key ));
                    alldict.Add(kStr, pair.Value);
                }

                idx++;
                Util.WriteTrace(string.Format("全国运费数据进度：{0}/{1}", idx, areas.Count));
            }

            // A full download gives one record per ordered pair, so 3 provinces would give 9;
            // failures lower allCount, but the mismatch is only shown and the collected data is
            // still saved.
            if( allCount != areas.Count * areas.Count )
            {
                var msg = string.Format("全国省份（{0}）向所有其他省份查询运费数据，预期只能下载{0}条记录。实际下载{1}条", areas.Count * areas.Count, allCount);
                MsgBox.ShowAsyncText(msg);
            }

            //序列化全部下载的数据
            string properFile = GetCarriageFileName();
            // Replaces the whole cache rather than merging it with the data already loaded.
            _soCarriage.Data = alldict;
            _soCarriage.SaveToFile(true);
        }

        /// <summary>
        /// 下载全国地区的3级物流数据
        /// </summary>
        private static void DistrictDownAndSerialize(string sellerMain)
        {
            var areas = AreaMgr.GetAllArea();
            // Replaced here, so failures recorded by the province pass that ran just before are
            // dropped and only this pass's failures are saved.
            _failArea = new List<List<Area>>();

            // Used only for the log line; an empty area list throws here before any download
            // starts.
            var a = areas[0];
            // A null source makes every DownLoader send an empty from id, giving one request per
            // area.
            var count = DownAndSerialize(null, areas, sellerMain);

            Log.Info(string.Format("下载区域{0}(ID:{1})与其他全部地区的物流数据。成功{2}次，剩余{3}次等待重下载。总{4}次，进度{5}。", new object[] { a.Name, a.Id, count, areas.Count - count, 1, areas.Count}));

            if (_failArea.Count > 0)
            {
                // Written under the app data directory, not beside the executable like the two
                // caches, and only when at least one pair failed.
                var so = new SeriableObject<List<List<Area>>>(GetFailFilename(), null, true, true, true);
                so.Data = _failArea;
                so.SaveToFile(true);
            }
        }

        private static string GetCarriageFileName()
        {
            return PathEx.StartUpPathOfExe + "StateCarriage.xml";
        }
        
        /// <summary>
        /// Any two areas in the same pair of states share a key; for example, source state id 1 and
        /// target state id 2 give "1_2".
        /// </summary>
        private static string GetSourceTargetIdKey(long source, long target)
        {
            return AreaMgr.GetStateIdByAnyAreaId(source).ToString() + "_" + AreaMgr.GetStateIdByAnyAreaId(target).ToString();
        }
        
        /// <summary>
        /// 下载  某地区到 所有 地区的物流信息
        /// </summary>
        /// <param name="a"></param>
        /// <param name="allList"></param>
        private static Dictionary<string, List<LogisticsPartner>> DownCarrage(Area a, List<Area> allList, string sellerMain)
        {
            int recycleCount = 0;

            var partnerdict = new Dictionary<string, List<LogisticsPartner>>();
            try
            {
                var dlist = new List<DownLoader>();
                // Each round first waits until at most _maxThread - 1 loaders run, so CreateThread
                // can always start at least one more and i keeps advancing.
                for( int i = 0 ; i < allList.Count ; )
                {
                    //收获干活完成的马甲
                    recycleCount += RecycleThread(dlist, _maxThread - 1 , partnerdict);

                    //创建线程
                    var count = CreateThread(i, allList, dlist, a, sellerMain );
                    i += count;
                    // recycleCount starts at 0, so the first round always logs; later rounds log
                    // only when the finished count lands on a multiple of 100.
                    if( recycleCount%100 == 0 )
                        Log.Info( string.Format("正在下载数据。发送{0}/{1}次。", i, allList.Count));
                }

                //然后，等待所有人结账下班
                var finalRecycle = RecycleThread(dlist,0 , partnerdict);
                // With left 0, this waits until every started loader has finished or failed.
                recycleCount += finalRecycle;
            }
            catch (Exception e)
            {
                // An exception ends the batch early; the partial dictionary is still returned, and
                // loaders already started keep running on their own threads.
                Log.Exception(e);
            }

            return partnerdict;
        }

        //给传入的运费集合加上包裹
        private static void FillCarriage(List<LogisticsPartner> partners, long source, long target)
        {
            // Carriage is stored per province pair, so both area codes are reduced to state ids; a
            // missing key throws KeyNotFoundException up to GetLogisPartner.
            var partnerKey = GetSourceTargetIdKey(source, target);
            var carrs = _soCarriage.Data[partnerKey];

            foreach (LogisticsPartner p in partners)
            {
                // Matched by CompanyId; carriers missing from the carriage list, or holding null
                // carriage there, keep their current Carriage.
                LogisticsPartner cr = GetPartnerById(carrs, p.Partner.CompanyId);
                if (cr != null && cr.Carriage != null)
                {
                    // These partners are the same objects held in the district cache, so this
                    // assignment also changes the cached entry.
                    p.Carriage = cr.Carriage;
                }
            }
        }

        /// <summary>
        /// Linear scan that returns the first entry with a matching CompanyId, or null if none
        /// matches.
        /// </summary>
        private static LogisticsPartner GetPartnerById(List<LogisticsPartner> carrs, long companyid)
        {
            LogisticsPartner fitered = null;
            foreach (LogisticsPartner t in carrs)
            {
                if (t.Partner.CompanyId == companyid)
                {
                    fitered = t;
                    break;
                }
            }

            return fitered;
        }

        private static List<LogisticsPartner> GetPartners(string source, string target)
        {
            List<LogisticsPartner> ls = new List<LogisticsPartner>();
            // A missing source or target key throws KeyNotFoundException, which is logged, and an
            // empty list is returned.
            try
            {
                //获取源地到全国其他地区快递信息
                var s2All = _soDistrict.Data[source];
                //获取目标地到全国其他地区快递信息
                var t2All = _soDistrict.Data[target];
   
                //取交集，源地和目标地都支持的快递
                foreach (LogisticsPartner p in t2All)
                {
                    // Keeps the target list's order and objects, holding each carrier whose
                    // CompanyId also appears in the source list.
                    if (Contains(s2All, p))
                    {
                        ls.Add(p);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return ls;
        }

        //判断快递列表是否包含传入的快递
        private static bool Contains(List<LogisticsPartner> tlist, LogisticsPartner p)
        {
            return GetPartnerById(tlist, p.Partner.CompanyId) != null;
        }

        private static string GetFailFilename()
        {
            return PathEx.GetFilenameUnderAppDataDir("District_Fail_download.xml");
        }

        #region 根据传入的3级区下载到其他所有3级区的快递信息

        /// <summary>
        /// Cap on concurrent DownLoader threads, shared by both download passes.
        /// </summary>
        private static int _maxThread = 35;
        /// <summary>
        /// Shared with DownLoader threads, which add [from, to] pairs to it under a lock on this
        /// list.
        /// </summary>
        private static List<List<Area>> _failArea = new List<List<Area>>();
        /// <summary>
        /// Same throttled loop as DownCarrage, but the result replaces the district cache and is
        /// saved; returns the number of finished downloads, or the count reached so far if an
        /// exception is caught and logged.
        /// </summary>
        private static int DownAndSerialize(Area a, List<Area> allList, string sellerMain)
        {
            int recycleCount = 0;
            try
            {
                var partnerdict = new Dictionary<string, List<LogisticsPartner>>();
                var dlist = new List<DownLoader>();
                for (int i = 0; i < allList.Count; )
                {
                    //收获干活完成的马甲
                    recycleCount += RecycleThread(dlist, _maxThread - 1, partnerdict);

                    //创建线程
                    var count = CreateThread(i, allList, dlist, a, sellerMain);
                    i += count;
                    if (recycleCount % 100 == 0)
                        Log.Info(string.Format("正在下载数据。发送{0}/{1}次。", i, allList.Count));
                }

                //然后，等待所有人结账下班
                var finalRecycle = RecycleThread(dlist, 0, partnerdict);
                recycleCount += finalRecycle;

                //持久化数据
                var properFile = GetDistrictFileName();
                _soDistrict.Data = partnerdict;
                _soDistrict.SaveToFile(true);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            return recycleCount;
        }

        #region 线程代码

        /// <summary>
        /// 获取运费信息的线程。
        /// 获取成功后保存到parters中
        /// </summary>
        private class DownLoader
        {
            public Area fromArea;
            public Area toArea;
            string _sellerMain;
            /// <summary>
            /// Set through the out argument of LogisticsPartnersGet.Down; RecycleThread reads it
            /// only after IsFinished is true.
            /// </summary>
            public List<LogisticsPartner> parters;
            /// <summary>
            /// At most one of IsFail and IsFinished becomes true, and RecycleThread removes the
            /// loader once either is set.
            /// </summary>
            public bool IsFail = false;
            public bool IsFinished = false;

            /// <summary>
            /// Creating a loader launches its request at once; as a background thread it does not
            /// keep the process alive.
            /// </summary>
            public DownLoader(Area a1, Area a2, string sellerMain)
            {
                _sellerMain = sellerMain;
                fromArea = a1;
                toArea = a2;

                var t = new System.Threading.Thread(Down);
                t.IsBackground = true;
                t.Start();
            }

            /// <summary>
            /// Runs on the loader's own thread, with up to three tries, sleeping 1, 2 and then 3
            /// seconds after each failed try, the last one included, so a failing pair takes at
            /// least 6 seconds.
            /// </summary>
            private void Down()
            {
                //下载, 最多尝试3次
                for (int j = 0 ; j < 3 ; j++ )
                {
                    // A null source becomes an empty id, which is what the district pass sends.
                    string fromAreaId = (fromArea == null ? "" : fromArea.Id.ToString());
                    var suc = LogisticsPartnersGet.Down(fromAreaId, toArea.Id.ToString(), out parters, _sellerMain);
                    if (suc)
                    {
                        IsFinished = true;
                        break;
                    }
                    System.Threading.Thread.Sleep((j + 1) * 1000);
                }

                // After three failed tries the loader is flagged and its [from, to] pair is kept
                // for the failure file.
                if (!IsFinished) //下载失败
                {
                    IsFail = true;
                    var list = new List<Area>();
                    list.Add(fromArea);
                    list.Add(toArea);

                    lock (_failArea)
                    {
                        _failArea.Add(list);
                    }
                    Log.Info(string.Format("[下载地区信息失败，残忍停止尝试。fromName[{0}], fromId[{1}], toName[{2}], toId[{3}]]", fromArea?.Name, fromArea?.Id, toArea?.Name, toArea?.Id));
                }
            }

            /// <summary>
            /// Text logged by RecycleThread when it drops a failed loader.
            /// </summary>
            internal string GetFailDesc()
            {
                return string.Format("[下载地区信息失败，残忍停止尝试。fromName[{0}], fromId[{1}], toName[{2}], toId[{3}]]", fromArea?.Name, fromArea?.Id, toArea.Name, toArea.Id);
            }
        }

        /// <summary>
        /// Polls every 100 ms until no more than left loaders remain, storing finished results
        /// under the target area id and returning how many finished, failures excluded; left 34
        /// with 35 running returns once one ends, and left 0 waits for all.
        /// </summary>
        private static int RecycleThread(List<DownLoader> dlist, int left, Dictionary<string, List<LogisticsPartner>> dict)
        {
            int recycleThread = 0;
            while (dlist.Count > left)
            {
                System.Threading.Thread.Sleep(100);
                DispatcherEx.DoEvents();
                for (int i = 0; i < dlist.Count; i++)
                {
                    DownLoader d = dlist[i];
                    if (d.IsFail)
                    {
                        Log.Error(d.GetFailDesc());
                        // RemoveAt shifts later items down, so i steps back to check the item that
                        // now sits at this index.
                        dlist.RemoveAt(i);
                        i--;
                        continue;
                    }

                    if (d.IsFinished)
                    {
                        //追加该物流数据到容器里，如果重复了会报错
                        var key = d.toArea.Id.ToString();
                        // A repeated target id keeps the first result and only logs, but the
                        // loader still counts as finished.
                        if (dict.ContainsKey(key))
                        {
                            Log.Info("重复：" + key);
                            Log.Info("连接线程：" + GetDesc(dict[key]));
                            Log.Info("异步线程：" + GetDesc(dict[key]));
                        }
                        else
                        {
                            dict.Add(key, d.parters);
                        }

                        dlist.RemoveAt(i);
                        i--;
                        recycleThread++;
                    }

                }
            }
            return recycleThread;
        }

        private static int CreateThread(int idxfrom, List<Area> allList, List<DownLoader> dlist, Area areafrom, string sellerMain)
        {
            int createCount = 0;
            // Stops at the end of the list or once _maxThread loaders run; the caller adds the
            // returned count to its index.
            while (idxfrom < allList.Count && dlist.Count < _maxThread)
            {
                var d = new DownLoader(areafrom, allList[idxfrom], sellerMain);
                dlist.Add(d);
                idxfrom++;
                createCount++;
            }

            return createCount;
        }

        private static string GetDesc(List<LogisticsPartner> list)
        {
            // A failure such as a null list is logged and leaves this placeholder, while an empty
            // list yields no text.
            string str = "<empty>";
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (LogisticsPartner p in list)
                {
                    sb.AppendLine(GetDesc(p));
                }
                str = sb.ToString();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            return str;
        }

        private static string GetDesc(LogisticsPartner p)
        {
            // Serializes p to XML text for the duplicate-key log lines.
            XmlSerializer xmlserializer = new XmlSerializer(p.GetType());

            MemoryStream ms = new MemoryStream();

            xmlserializer.Serialize(ms, p);
            // Rewinds the stream so ReadToEnd returns the XML just written rather than nothing.
            ms.Position = 0;

            StreamReader sr = new StreamReader(ms);

            string xml = sr.ReadToEnd();

            sr.Close();

            return xml;
        }

        #endregion

        /// <summary>
        /// Kept beside the executable, like the carriage file.
        /// </summary>
        private static string GetDistrictFileName()
        {
            return PathEx.StartUpPathOfExe + "StateDistrict.xml";
        }
        #endregion   
    }
}
