/*
 * Sync upload for one DbAccount: a list of typed entities together with a ServerSynTick value.
 */
using System.Collections.Generic;

namespace EaseTalkClientServerShare.Entity
{
    public class SynUploadEntity
    {
        public string DbAccount { get; set; }

        public List<EaseTalkEntityBase> DataList { get; set; }

        public long ServerSynTick { get; set; }
    }
}
