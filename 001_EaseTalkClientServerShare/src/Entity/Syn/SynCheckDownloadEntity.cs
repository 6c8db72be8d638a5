/*
 * Server's answer to a sync check for one DbAccount: its highest server timestamp, its count of
 * undeleted records, and two flags that gate re-downloading and further checking. The counts sit
 * beside the client's own figures from SynCheckUploadEntity.
 */
namespace EaseTalkClientServerShare.Entity.Syn
{
    public  class SynCheckDownloadEntity
    {
        public string DbAccount { get; set; }
        public long MaxDbAccountServerTimestamp { get; set; }
        /// <summary>
        /// 服务器未删除的数据数量
        /// </summary>
        public int UnDeleteRecordCount { get; set; }

        /// <summary>
        /// 服务器允许重下
        /// 是否允许客户端重新下载旧的备份文件以及数据库:如果是则客户端将用自身与服务器数据库的并集(以修改时间为准)替换原数据库
        /// </summary>
        public bool IsAllowRedownAll { get; set; }

        /// <summary>
        /// 服务器是否允许检查同步情况:如果为false则可能需要停止上传，等待与服务器上次的同步状态确认后再继续
        /// </summary>
        public bool IsServerAllowSynCheck { get; set; }
    }
}
