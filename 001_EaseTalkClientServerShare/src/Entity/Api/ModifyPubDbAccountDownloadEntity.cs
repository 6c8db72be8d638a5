/*
 * Reply carrying an IsOk flag and a SynJsons array of serialized records.
 */
namespace EaseTalkClientServerShare.Entity.Api
{
    public class ModifyPubDbAccountDownloadEntity
    {
        public bool IsOk;
        /// <summary>
        /// 返回需要批量同步的所有数据
        /// </summary>
        public string[] SynJsons;
    }
}
