
namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// No total is stored: the number of calls is OkCount + FailCount.
    /// </summary>
    public class CallCountEntity
    {
        /// <summary>
        /// 调用成功的统计次数
        /// </summary>
        public int OkCount;

        /// <summary>
        /// 调用失败的次数统计
        /// </summary>
        public int FailCount;
    }
}
