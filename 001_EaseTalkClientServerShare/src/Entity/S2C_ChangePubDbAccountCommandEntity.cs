/*
 * Server command carrying the old and new PubDbAccount as integers and the seller's main name, on
 * top of the base Name, Value and Tag.
 */
namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// 服务器指挥客户端负责的小二全部切换到新的公共账号时执行的命令
    /// 由此传达新的公共账号信息
    /// </summary>
    public class S2C_ChangePubDbAccountCommandEntity:ServerToClientCommandEntity
    {
        public int OldPubDbAccount;
        public int NewPubDbAccount;
        /// <summary>
        /// 掌柜名
        /// </summary>
        public string SellerMainName;
    }
}
