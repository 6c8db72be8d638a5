/*
 * Client side of a sync check for one DbAccount: the occasion that triggered it, its latest server
 * sync time and its own count of undeleted records.
 */
namespace EaseTalkClientServerShare.Entity.Syn
{
    public class SynCheckUploadEntity
    {
        public string DbAccount { get; set; }
        public CheckOccasionEnum Occasion { get; set; }
        public long MaxDbAccountServerSynTime { get; set; }
        /// <summary>
        /// 客户端端未删除的数据数量
        /// </summary>
        public int ClientUnDeleteCount { get; set; }
    }
}
