using System;

namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// Upload envelope: Version starts at 1, with PcId and Timestamp sent alongside Data.
    /// </summary>
    public class UploadEntity<T>
    {
        /// <summary>
        /// v2是将所有实体都封装到Entity下
        /// </summary>
        public int Version = 1;

        public string PcId;
        /// <summary>
        /// 时间戳
        /// </summary>
        public long Timestamp;

        /// <summary>
        /// 上传的数据对象
        /// </summary>
        public T Data;
    }


}
