/*
 * Response pairing one MainNick with its Ssk string.
 */
namespace EaseTalkClientServerShare.Entity
{
    public  class SskDownloadEntity
    {
        public string MainNick;
        /// <summary>
        /// 如果为null或空则表示获取ssk(shopserversecretkey)值失败
        /// </summary>
        public string Ssk;
    }
}
