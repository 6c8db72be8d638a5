namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// Wraps Data with the Error status from DownloadState; check IsOk before trusting Data.
    /// </summary>
    public class DownloadEntity<T>:DownloadState
    {
        public T Data;
    }

    /// <summary>
    /// 表示下载状态的状态码类型
    /// </summary>
    public class DownloadState
    {
        /// <summary>
        /// 如果对此下载进行状态类型转换及反序列化时出现问题则返回异常的字符串
        /// 如果Json正常无需返回值，则应该返回null或空字符串
        /// </summary>
        public string Error;

        /// <summary>
        /// 如果Error为null或空则返回true
        /// </summary>
        /// <returns></returns>
        public bool IsOk() { return string.IsNullOrEmpty(Error); }

    }
}
