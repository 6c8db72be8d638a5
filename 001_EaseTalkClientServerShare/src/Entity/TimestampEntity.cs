/*
 * Wraps one long timestamp, given at construction and kept in a public field.
 */
namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// 从服务器获取到的时间戳实体
    /// </summary>
    public class TimestampEntity
    {
        /// <summary>
        /// 时间戳，13位int64数字(到毫秒)
        /// </summary>
        public long Timestamp;

        public TimestampEntity(long tick)
        {
            this.Timestamp = tick;
        }
    }
}
