/*
 * Sync batch for one DbAccount: entity JSON strings plus a server tick. DeserializeEntities turns
 * the strings into EaseTalkEntityBase objects in their original order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ErenLib;

namespace EaseTalkClientServerShare.Entity
{
    public class SynDownloadEntity
    {
        public string DbAccount {get;set;}
        public List<string> DataList { get; set; }
        public long ServerSynTick { get; set; }


        public List<EaseTalkEntityBase> DeserializeEntities()
        {
          return  DeserializeEntities(DataList);
        }

        public static List<EaseTalkEntityBase> DeserializeEntities(IEnumerable<string>jsons)
        {
            List<EaseTalkEntityBase> re = new List<EaseTalkEntityBase>();
            // Each string yields one entity, appended in input order; every result is checked with
            // Util.Assert before it is added. A null DataList makes the foreach throw
            // NullReferenceException.
            foreach (string json in jsons)
            {
                EaseTalkEntityBase common = ErenLib.Util.DeserializeWithTypeName<EaseTalkEntityBase>(json);
                Util.Assert(common != null); 
               
                re.Add(common);
            }

            return re;

        }



    }
}
