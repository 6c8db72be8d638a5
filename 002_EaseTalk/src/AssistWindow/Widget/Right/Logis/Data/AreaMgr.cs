/*
 * Builds an in-memory area hierarchy from the embedded CSV text and answers lookups over it. The
 * static constructor first parses every record into _alist. It then walks province → city → town
 * to fill three dictionaries: concatenated names to id, leaf id to province name, and any of those
 * ids to its province id. Name-based queries scan _alist linearly and return the first match in
 * data order, so record order decides ties. ParseArea splits one free-form string into province,
 * city and town by prefix matching against those lists, and the test region derives
 * suffix-stripped name variants into local lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ErenLib;
using ErenLib.Misc;
using ErenLib.Net;
using Top.Api.Domain;

namespace EaseTalk.AssistWindow.Widget.Right.Logis.Data
{
    class AreaMgr
    {
        /// <summary>
        /// Each line is one record: id, name, parent id, type, and a fifth field read as Zip. Type
        /// 2 rows are treated as provinces, type 3 rows point at a province, type 4 rows at a type
        /// 3 row, and type 5 rows at a type 4 row; only types 2 to 4 enter the lookup dictionaries.
        /// </summary>
        static string s = "190000,北京市,1,2,610000\n200000,上海市,1,2,\n290000,天津市,1,2,\n500000,重庆市,1,2,\n190001,北京城区,190000,3,\n190002,北京郊县,190000,3,\n190003,天津城区,290000,3,\n190004,天津郊县,290000,3,\n190005,上海城区,200000,3,\n190006,上海郊县,200000,3,\n190007,重庆城区,500000,3,\n190008,重庆郊县,500000,3,\n190101,东城区,190001,4,\n190102,西城区,190001,4,\n190103,朝阳区,190001,4,\n190104,丰台区,190001,4,\n190105,石景山区,190001,4,\n190106,海淀区,190001,4,\n190107,门头沟区,190001,4,\n190108,房山区,190001,4,\n190109,通州区,190001,4,\n190110,昌平区,190001,4,\n190111,大兴区,190001,4,\n190112,顺义区,190001,4,\n190113,怀柔区,190001,4,\n190114,平谷区,190001,4,\n190115,日翼双津开发区,190001,4,\n190116,北京市辖区,190001,4,\n190201,密云县,190002,4,\n190202,延庆县,190002,4,\n190203,燕郊开发区,190002,4,\n190204,北京市辖县,190002,4,\n190301,和平区,190003,4,\n190302,河东区,190003,4,\n190303,河西区,190003,4,\n190304,南开区,190003,4,\n190305,河北区,190003,4,\n190306,红桥区,190003,4,\n190307,东丽区,190003,4,\n190308,西青区,190003,4,\n190309,津南区,190003,4,\n190310,北辰区,190003,4,\n190311,武清区,190003,4,\n190312,宝坻区,190003,4,\n190313,宁河区,190003,4,\n190314,静海区,190003,4,\n190315,天津市辖区,190003,4,\n190401,蓟县,190004,4,\n190501,黄浦区,190005,4,\n190502,卢湾区,190005,4,\n190503,徐汇区,190005,4,\n190504,长宁区,190005,4,\n190505,静安区,190005,4,\n190506,普陀区,190005,4,\n190507,闸北区,190005,4,\n190508,虹口区,190005,4,\n190509,杨浦区,190005,4,\n190510,闵行区,190005,4,\n190511,宝山区,190005,4,\n190512,嘉定区,190005,4,\n190513,浦东新区,190005,4,\n190514,金山区,190005,4,\n190515,松江区,190005,4,\n190516,青浦区,190005,4,\n190517,南汇区,190005,4,\n190518,奉贤区,190005,4,\n190519,上海市辖区,190005,4,\n190601,崇明县,190006,4,\n190701,渝中区,190007,4,\n190702,大渡口区,190007,4,\n190703,江北区,190007,4,\n190704,沙坪坝区,190007,4,\n190705,九龙坡区,190007,4,\n190706,南岸区,190007,4,\n190707,北碚区,190007,4,\n190708,万盛区,190007,4,\n190709,双桥区,190007,4,\n190710,渝北区,190007,4,\n190711,巴南区,190007,4,\n190712,万州庙港工业园区,190007,4,\n190713,重庆市辖区,190007,4,\n190801,万州区,190008,4,\n190802,黔江区,190008,4,\n190803,涪陵区,190008,4,\n190804,国家级高新技术产业开发区,190008,4,\n190805,江津市,190008,4,\n190806,合川市,190008,4,\n190807,双桥经济开发区,190008,4,\n190808,绍兴市,190008,4,\n190809,长寿区,190008,4,\n190810,潼南县,190008,4,\n190811,荣昌县,190008,4,\n190812,璧山县,190008,4,\n190813,铜梁县,190008,4,\n190814,梁平县,190008,4,\n190815,城口县,190008,4,\n190816,丰都县,190008,4,\n190817,垫江县,190008,4,\n190818,武隆县,190008,4,\n190819,忠县,190008,4,\n190820,开县,190008,4,\n190821,云阳县,190008,4,\n190822,奉节县,190008,4,\n190823,巫山县,190008,4,\n190824,巫溪县,190008,4,\n190825,石柱土家族自治县,190008,4,\n190826,秀山土家族苗族自治县,190008,4,\n190827,酉阳土家族苗族自治县,190008,4,\n190828,彭水苗族土家族自治县,190008,4,\n190829,重庆市县城,190008,4,\n190901,北京市东城区,190101,5,\n190902,北京市西城区,190102,5,\n190903,北京市朝阳区,190103,5,\n190904,北京市丰台区,190104,5,\n190905,北京市石景山区,190105,5,\n190906,北京市海淀区,190106,5,\n190907,北京市门头沟区,190107,5,\n190908,北京市房山区,190108,5,\n190909,北京市通州区,190109,5,\n190910,北京市昌平区,190110,5,\n190911,北京市大兴区,190111,5,\n190912,北京市顺义区,190112,5,\n190913,北京市怀柔区,190113,5,\n190914,北京市平谷区,190114,5,\n190915,北京市日翼双津开发区,190115,5,\n190916,北京市辖区,190116,5,\n190917,北京市密云县,190201,5,\n190918,北京市延庆县,190202,5,\n190919,北京市燕郊开发区,190203,5,\n190920,天津市和平区,190301,5,\n190921,天津市河东区,190302,5,\n190922,天津市河西区,190303,5,\n190923,天津市南开区,190304,5,\n190924,天津市河北区,190305,5,\n190925,天津市红桥区,190306,5,\n190926,天津市东丽区,190307,5,\n190927,天津市西青区,190308,5,\n190928,天津市津南区,190309,5,\n190929,天津市北辰区,190310,5,\n190930,天津市武清区,190311,5,\n190931,天津市宝坻区,190312,5,\n190932,天津市宁河区,190313,5,\n190933,天津市静海区,190314,5,\n190934,天津市辖区,190315,5,\n190935,天津市蓟县,190401,5,\n190936,上海市黄浦区,190501,5,\n190937,上海市卢湾区,190502,5,\n190938,上海市徐汇区,190503,5,\n190939,上海市长宁区,190504,5,\n190940,上海市静安区,190505,5,\n190941,上海市普陀区,190506,5,\n190942,上海市闸北区,190507,5,\n190943,上海市虹口区,190508,5,\n190944,上海市杨浦区,190509,5,\n190945,上海市闵行区,190510,5,\n190946,上海市宝山区,190511,5,\n190947,上海市嘉定区,190512,5,\n190948,上海市浦东新区,190513,5,\n190949,上海市金山区,190514,5,\n190950,上海市松江区,190515,5,\n190951,上海市青浦区,190516,5,\n190952,上海市南汇区,190517,5,\n190953,上海市奉贤区,190518,5,\n190954,上海市辖区,190519,5,\n190955,上海市崇明县,190601,5,\n190956,重庆市渝中区,190701,5,\n190957,重庆市大渡口区,190702,5,\n190958,重庆市江北区,190703,5,\n190959,重庆市沙坪坝区,190704,5,\n190960,重庆市九龙坡区,190705,5,\n190961,重庆市南岸区,190706,5,\n190962,重庆市北碚区,190707,5,\n190963,重庆市万盛区,190708,5,\n190964,重庆市双桥区,190709,5,\n190965,重庆市渝北区,190710,5,\n190966,重庆市巴南区,190711,5,\n190967,重庆市万州庙港工业园区,190712,5,\n190968,重庆市辖区,190713,5,\n190969,重庆市万州区,190801,5,\n190970,重庆市黔江区,190802,5,\n190971,重庆市涪陵区,190803,5,\n190972,重庆市国家级高新技术产业开发区,190804,5,\n190973,重庆市江津市,190805,5,\n190974,重庆市合川市,190806,5,\n190975,重庆市双桥经济开发区,190807,5,\n190976,重庆市绍兴市,190808,5,\n190977,重庆市长寿区,190809,5,\n190978,重庆市潼南县,190810,5,\n190979,重庆市荣昌县,190811,5,\n190980,重庆市璧山县,190812,5,\n190981,重庆市铜梁县,190813,5,\n190982,重庆市梁平县,190814,5,\n190983,重庆市城口县,190815,5,\n190984,重庆市丰都县,190816,5,\n190985,重庆市垫江县,190817,5,\n190986,重庆市武隆县,190818,5,\n190987,重庆市忠县,190819,5,\n190988,重庆市开县,190820,5,\n190989,重庆市云阳县,190821,5,\n190990,重庆市奉节县,190822,5,\n190991,重庆市巫山县,190823,5,\n190992,重庆市巫溪县,190824,5,\n190993,重庆市石柱土家族自治县,190825,5,\n190994,重庆市秀山土家族苗族自治县,190826,5,\n190995,重庆市酉阳土家族苗族自治县,190827,5,\n190996,重庆市彭水苗族土家族自治县,190828,5,\n190997,重庆市 县城,190829,5";

        /// <summary>
        /// Replaced wholesale by InitAreaList; GetAllArea hands out this same list object, so
        /// changes made through it reach every lookup.
        /// </summary>
        static List<Area> _alist = new List<Area>();   //地区列表
        /// <summary>
        /// Key is province name + city name + town name with no separator, built in InitAreaIdDict;
        /// value is the town id, or the city id when that city has no towns.
        /// </summary>
        static Dictionary<string, long> _areaIdDict = new Dictionary<string, long>();
        /// <summary>
        /// Maps town ids, and ids of cities without towns, to the province name; province ids and
        /// type 5 ids are absent.
        /// </summary>
        static Dictionary<long, string> _idProvinceDict = new Dictionary<long, string>();
        /// <summary>
        /// Maps each province, city and town id to its province id, e.g. 190101, 190001 and 190000
        /// all map to 190000.
        /// </summary>
        static Dictionary<long, long> _anyIdToStateIdDict = new Dictionary<long, long>();
        /// <summary>
        /// Order matters: InitAreaIdDict reads _alist through GetProvinceAreaList and the child
        /// lookups, so the list must be parsed first.
        /// </summary>
        static AreaMgr()
        {
            InitAreaList();
            InitAreaIdDict();
        }

        /// <summary>
        /// Parses s line by line and keeps a line only when it splits into exactly five fields, so
        /// a record with fewer fields (the last line carries four) is dropped. A non-numeric id,
        /// parent or type makes Convert throw; that is logged and stops parsing, leaving the
        /// records read so far in _alist.
        /// </summary>
        private static void InitAreaList()
        {
            try
            {
                _alist = new List<Top.Api.Domain.Area>();

                StringReader sread = new StringReader(s);
                // Peek returns -1 only at the end of the text, so the final line is read even
                // without a trailing newline.
                while (sread.Peek() != -1)
                {
                    string line = sread.ReadLine();
                    List<string> itemsList = CsvConvertor.SplitCsvString(line);
                    if (itemsList.Count == 5)
                    {
                        Top.Api.Domain.Area a = new Top.Api.Domain.Area();
                        a.Id = Convert.ToInt64(itemsList[0]);
                        a.Name = itemsList[1].Trim();
                        a.ParentId = Convert.ToInt64(itemsList[2]);
                        a.Type = Convert.ToInt64(itemsList[3]);
                        a.Zip = itemsList[4].Trim();
                        _alist.Add(a);
                    }
                }
                sread.Close();
            }
            catch (Exception e)
            {
                ErenLib.Log.Exception(e, "InitAreaList");
            }
        }
        /// <summary>
        /// Delegates to the name-based overload with the three parts of a parsed address.
        /// </summary>
        internal static long GetAreaCode(Area3Level a)
        {
            return GetAreaCode(a.Province, a.City, a.Town);
        }
        /// <summary>
        /// Concatenates the three names and looks them up in _areaIdDict, returning -1 when absent.
        /// Because there is no separator, only the joined text matters, and for a city with no
        /// towns both (province, city, "") and (province, city, city) resolve to the city id.
        /// </summary>
        public static long GetAreaCode(string province, string city, string town)
        {
            long code = -1;
            string key = province + city + town;
            if (_areaIdDict.ContainsKey(key))
                code = _areaIdDict[key];
            return code;
        }

        /// <summary>
        /// Returns names of type 2 records in data order; ParseProvince tries prefixes in this
        /// order.
        /// </summary>
        public static List<string> GetProvinceList()
        {
            List<string> provs = new List<string>();
            foreach (Top.Api.Domain.Area a in _alist)
            {
                if(a.Type==2)
                    provs.Add(a.Name);
            }
            return provs;
        }
        /// <summary>
        /// Same filter as GetProvinceList but keeps the Area objects, which drive InitAreaIdDict
        /// and the district listings.
        /// </summary>
        public static List<Area> GetProvinceAreaList()
        {
            List<Area> plist = new List<Area>();
            foreach (Area a in _alist)
            {
                if (a.Type == 2)
                    plist.Add(a);
            }
            return plist;
        }
        /// <summary>
        /// Resolves the province through GetAreaByName, which matches a record of any type, then
        /// returns names of all records whose ParentId equals its id; an unknown name gives an
        /// empty list.
        /// </summary>
        public static List<string> GetCityList(string province)
        {
            List<string> citylist = new List<string>();
            Top.Api.Domain.Area p = GetAreaByName(province);
            if (p != null)
            {
                foreach (Area a in _alist)
                {
                    if (a.ParentId == p.Id)
                        citylist.Add(a.Name);
                }
            }
            return citylist;
        }
        /// <summary>
        /// Full scan of _alist for direct children; procinvce must not be null.
        /// </summary>
        public static List<Area> GetCityList(Area procinvce)
        {
            List<Area> cities = new List<Area>();
            foreach(Area a in _alist)
            {
                if (a.ParentId == procinvce.Id)
                    cities.Add(a);
            }
            return cities;
        }
        /// <summary>
        /// Same as GetCityList(string) one level down: the first record of any type named city is
        /// taken as the parent.
        /// </summary>
        public static List<string> GetTownList(string city)
        {
            List<string> townlist = new List<string>();
            Top.Api.Domain.Area c = GetAreaByName(city);
            if (c != null)
            {
                foreach (Area a in _alist)
                {
                    if (a.ParentId == c.Id)
                        townlist.Add(a.Name);
                }
            }
            return townlist;
        }
        public static List<Area> GetTownList(Area city)
        {
            List<Area> town = new List<Area>();
            foreach (Area a in _alist)
            {
                if (a.ParentId == city.Id)
                    town.Add(a);
            }
            return town;
        }
        public static List<string> GetNameList(List<Area> arealist)
        {
            List<string> nlist = new List<string>();
            foreach (Area a in arealist)
            {
                nlist.Add(a.Name);
            }
            return nlist;
        }

        /// <summary>
        /// Trims name and returns the first record with that exact name regardless of type, or
        /// null; a null name throws on Trim.
        /// </summary>
        private static Area GetAreaByName(string name)
        {
            Area ret = null;
            name = name.Trim();
            foreach (Area a in _alist)
            {
                if (a.Name == name)
                {
                    ret = a;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Like GetAreaByName but restricted to type 2 records, so a lower-level record sharing a
        /// province's name is not returned.
        /// </summary>
        internal static Area GetProvinceAreaByName(string province)
        {
            Area ret = null;
            province = province.Trim();
            foreach (Area a in _alist)
            {
                if (a.Type == 2 && a.Name == province)
                {
                    ret = a;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the province name for an id listed in _idProvinceDict, otherwise an empty
        /// string; a province's own id also gives an empty string.
        /// </summary>
        internal static string GetProvinceById(long id)
        {
            string ret = "";
            if (_idProvinceDict.ContainsKey(id))
                ret = _idProvinceDict[id];
            return ret;
        }

        /// <summary>
        /// Walks provinces, their child cities and the cities' child towns. Entries are written
        /// with the indexer, so when two paths build the same key the later one in data order wins.
        /// </summary>
        private static void InitAreaIdDict()
        {
            List<Area> pdlist = GetProvinceAreaList();
            foreach(Area a in pdlist)
            {
                _anyIdToStateIdDict[a.Id] = a.Id;
                List<Area> citys = GetCityList(a);
                foreach(Area c in citys)
                {
                    _anyIdToStateIdDict[c.Id] = a.Id;
                    List<Area> towns = GetTownList(c);
                    // A city without towns is stored under both province+city+city and
                    // province+city, so an address that repeats the city as the district, or
                    // leaves the district out, still resolves to the city id.
                    if (towns.Count == 0)
                    {
                        string key = a.Name + c.Name + c.Name;
                        string key2 = a.Name + c.Name;
                        _areaIdDict[key] = c.Id;
                        _areaIdDict[key2] = c.Id;
                        _idProvinceDict[c.Id] = a.Name;
                    }
                    foreach(Area t in towns)
                    {
                        _anyIdToStateIdDict[t.Id] = a.Id;
                        string key = a.Name + c.Name + t.Name;
                        _areaIdDict[key] = t.Id;
                        _idProvinceDict[t.Id] = a.Name;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the indexer, so an id outside the province/city/town levels (such as a type 5 id or
        /// -1) throws KeyNotFoundException.
        /// </summary>
        internal static long GetStateIdByAnyAreaId(long source)
        {
            return _anyIdToStateIdDict[source];
        }

        /// <summary>
        /// Takes the first province name that prefixes the input, strips it, then the first child
        /// of that province that prefixes the rest; whatever remains becomes the town, possibly
        /// empty. Returns null when no province or no city matches. Example: 北京市北京城区东城区 gives 北京市,
        /// 北京城区, 东城区.
        /// </summary>
        internal static Area3Level ParseArea(string provinceCityTown)
        {
            Area3Level ret = null;
            string province = ParseProvince(provinceCityTown);
            if (!string.IsNullOrEmpty(province))
            {
                string cityTown = provinceCityTown.Substring(province.Length);

                string city = ParseCity(cityTown, province);
                if (!string.IsNullOrEmpty(city))
                {
                    string town = cityTown.Substring(city.Length);
                    ret = new Area3Level(province, city, town);
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public static List<Area> GetAllArea()
        {
            return _alist;
        }
        /// <summary>
        /// Lists one entry per leaf of the three-level walk: each town, or the city itself when it
        /// has no towns, in province → city → town order; type 5 records are not included.
        /// </summary>
        public static List<Area> GetAllDistrictArea()
        {//所有省市区
            List<Area> ret = new List<Area>();

            List<Area> pdlist = GetProvinceAreaList();
            foreach (Area a in pdlist)
            {
                List<Area> citys = GetCityList(a);
                foreach (Area c in citys)
                {
                    List<Area> towns = GetTownList(c);
                    if (towns.Count == 0)
                    {
                        ret.Add(c);
                        continue;
                    }
                    ret.AddRange(towns);
                }
            }
            return ret;
        }
        /// <summary>
        /// Adds one area per province, chosen by GetFirstDistrict.
        /// </summary>
        public static List<Area> GetFirstAreaOfProvinces()
        {//获取各省第一个地区
            List<Area> ret = new List<Area>();

            List<Area> pdlist = GetProvinceAreaList();
            foreach (Area a in pdlist)
            {
                List<Area> citys = GetCityList(a);
                Area first = GetFirstDistrict(citys);
                ret.Add(first);
            }
            return ret;
        }
        /// <summary>
        /// Picks the first town of the first city that has towns, or the first city if none has
        /// towns. An empty clist makes clist[0] throw ArgumentOutOfRangeException.
        /// </summary>
        private static Area GetFirstDistrict(List<Area> clist)
        {
            Area ret = null;
            foreach (Area c in clist)
            {
                List<Area> towns = GetTownList(c);
                if (towns.Count > 0)
                {
                    ret = towns[0]; 
                    break;
                }
            }
            if (ret == null)
                ret = clist[0];
            return ret;
        }
        
#region 测试地区解析
        /// <summary>
        /// The other name passes in this region are not called from here.
        /// </summary>
        public static void Test()
        {
            PrintCountyName();
        }

        /// <summary>
        /// Builds type 4 names plus variants with a trailing 县 or 市 removed, skipping 自治县/自治市
        /// endings and one-character remnants. It then de-duplicates, keeping first occurrences;
        /// the result stays in a local list.
        /// </summary>
        private static void PrintCountyName()
        {
            List<string> clist = GetAllName(4);
            // List.Remove drops only the first exact 县 entry, if there is one.
            clist.Remove("县");

            List<string> newclist = new List<string>();

            foreach (string countryName in clist)
            {
                string txt = countryName.Trim();
                string newdistclt = null;
                if (txt.EndsWith("县") && !txt.EndsWith("自治县"))
                {
                    newdistclt = txt.Substring(0, txt.Length - 1);
                }
                else if (txt.EndsWith("市") && !txt.EndsWith("自治市"))
                {
                    newdistclt = txt.Substring(0, txt.Length - 1);
                }
                if (newdistclt != null && !newclist.Contains(newdistclt) && newdistclt.Length > 1)
                    newclist.Add(newdistclt);
                // The original name is always appended after its stripped variant, so variants
                // precede originals and repeats are left for the second pass below.
                newclist.Add(countryName);
            }
            clist = newclist;

            newclist = new List<string>();
            foreach (string tc in clist)
            {
                if (!newclist.Contains(tc))
                    newclist.Add(tc);
            }
            clist = newclist;
        }
        /// <summary>
        /// For type 1 names, keeps both the text before the earliest suffix token the regex finds
        /// and the full trimmed name.
        /// </summary>
        private static void PrintContryName()
        {
            List<string> clist = GetAllName(1);

            List<string> nclist = new List<string>();
            // The regex returns the match that starts earliest in the string, so for a name ending
            // in 自治区 the cut falls at 自 unless a single-character token appears before it.
            string pattern = "(省|市|区|县|自治区|自治州|自治县|自治旗|地区|盟|距|特区)";
            foreach (string txt in clist)
            {
                Match ma = Regex.Match(txt.Trim(), pattern);
                if (ma != null && ma.Success)
                {
                    string newprov = txt.Substring(0, ma.Index);
                    nclist.Add(newprov);
                }
                nclist.Add(txt.Trim());
            }
        }
        /// <summary>
        /// Type 3 pass: strips a trailing 县 (one character) or 新区 (two characters) and keeps both
        /// forms; originals are not checked for duplicates.
        /// </summary>
        private static void PrintRegionName()
        {
            List<string> clist = GetAllName(3);
            clist.Remove("县");

            List<string> newclist = new List<string>();

            foreach (string countryName in clist)
            {
                string txt = countryName.Trim();
                string newdistclt = null;
                if (txt.EndsWith("县"))
                {
                    newdistclt = txt.Substring(0, txt.Length - 1);
                }
                else if (txt.EndsWith("新区"))
                {
                    newdistclt = txt.Substring(0, txt.Length - 2);
                }

                if (newdistclt != null && !newclist.Contains(newdistclt))
                    newclist.Add(newdistclt);
                newclist.Add(countryName);
            }
            clist = newclist;
        }
        /// <summary>
        /// Type 2 pass: strips a trailing 市 or the five-character 壮族自治区 ending, appending the
        /// stripped form before the full name.
        /// </summary>
        private static void PrintProvinceName()
        {
            List<string> plist = GetAllName(2);

            List<string> newplist = new List<string>();
            foreach (string pname in plist)
            {
                string txt = pname.Trim();
                if (txt.EndsWith("市"))
                {
                    newplist.Add(txt.Substring(0, txt.Length - 1));
                }
                else if(txt.EndsWith("壮族自治区"))
                {
                    newplist.Add(txt.Substring(0, txt.Length - 5));
                }
                else if (txt.EndsWith("壮族自治区"))
                {
                    newplist.Add(txt.Substring(0, txt.Length - 5));
                }

                newplist.Add(pname);
            }
            plist = newplist;
        }
        /// <summary>
        /// Sorts slist in place with string.CompareTo, then joins with | and removes the trailing
        /// separator; an empty list yields an empty string.
        /// </summary>
        private static string JoinStringList(List<string> slist, bool sort = true)
        {
            StringBuilder sb = new StringBuilder();
            slist.Sort((l, r) => { return l.CompareTo(r); });
            foreach (string n in slist)
            {
                sb.Append(n);
                sb.Append("|");
            }
            if(sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
        /// <summary>
        /// Names of all records whose Type equals type, in data order.
        /// </summary>
        private static List<string> GetAllName(int type)
        {
            List<Area> alist = GetAllArea();
            List<string> namels = new List<string>();
            foreach (Area a in alist)
            {
                if (a.Type == type)
                {
                    namels.Add(a.Name);
                }
            }
            return namels;
        }
#endregion
        #region AreaParse

        /// <summary>
        /// City names come from the province's direct children, so only a child of that province
        /// can match.
        /// </summary>
        private static string ParseCity(string cityTown, string province)
        {
            List<string> clist = GetCityList(province);
            return GetStartWithString(clist, cityTown);
        }

        private static string ParseProvince(string provinceCityTown)
        {
            List<string> plist = GetProvinceList();
            return GetStartWithString(plist, provinceCityTown);
        }

        /// <summary>
        /// Returns the first entry, in slist order, that txt starts with, or an empty string. When
        /// one name prefixes another, whichever comes first in slist wins.
        /// </summary>
        private static string GetStartWithString(List<string> slist, string txt)
        {
            string ret = "";
            foreach (string c in slist)
            {
                if (txt.StartsWith(c))
                {
                    ret = c;
                    break;
                }
            }
            return ret;
        }

        #endregion
    }
}
