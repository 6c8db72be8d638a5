/*
 * Keeps the full logistics company list in a JSON file under the app-data directory and reads it
 * from there. The list is downloaded through the TOP API and written to the file only when the
 * file yields nothing.
 */
using ErenLib;
using ErenLib.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Top.Api.Domain;

namespace EaseTalk.AssistWindow.Widget.Right.Logis.Data
{
    class LogisticsCompanyHelper
    {
        public static List<LogisticsCompany> GetAllLogisticsCompany(string sellerMain)
        {
            var list = Deserialize();
            // Empty covers a missing or unreadable file and JSON that deserializes to null.
            if (list.xIsNullOrEmpty())
            {
                DownAndSerialize(sellerMain);
                // If the download failed, this read gives the same empty result; there is no
                // further retry here.
                list = Deserialize();
            }
            return list;
        }
        private static List<LogisticsCompany> Deserialize()
        {
            var res = new List<LogisticsCompany>();
            try
            {
                string json = File.ReadAllText(GetFileName());
                res = JsonConvert.DeserializeObject<List<LogisticsCompany>>(json);
            }
            catch (Exception ex) { Log.Exception(ex); }
            return res;
        }

        private static bool DownAndSerialize(string sellerMain)
        {
            bool res = false;
            try
            {
                var result = EaseTalk.TopApi.Logis.LogisticsCompaniesGet.Down(sellerMain);
                // An API error becomes an exception, so the existing file is left unchanged and
                // false is returned.
                if (result.IsError) throw new Exception(result.SubErrMsg);

                File.WriteAllText(GetFileName(), JsonConvert.SerializeObject(result.LogisticsCompanies));

                res = true;
            }
            catch (Exception ex) { Log.Exception(ex); }
            return res;
        }

        private static string GetFileName() { return PathEx.GetFilenameUnderAppDataDir("LogisticsCompanies.dat"); }

        public static void Test()
        {

        }
    }
}
