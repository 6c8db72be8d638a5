/*
 * Login response: per-nick licenses, per-shop keys and catalog root ids, pending sync JSON, and
 * server notices such as a ban reason, renewal tip, commands and update state. IsClientBanToUse is
 * JsonIgnore, so it is never sent and is always derived from ClientBanReason on the receiving
 * side.
 */
using EaseTalkClientServerShare.Entity.Api.License;
using Newtonsoft.Json;

namespace EaseTalkClientServerShare.Entity
{
    public class LoginDownloadEntity
    {
        public DownloadNickInfo[] NickDatas;
        public DownloadShopInfo[] ShopDatas;
        public string[] SynJsons;

        /// <summary>
        /// 客户端是否被Ban导致无法使用，与授权用尽并无关系
        /// </summary>
        [JsonIgnore]
        public bool IsClientBanToUse { get { return !string.IsNullOrEmpty(ClientBanReason); } }
        /// <summary>
        /// 客户端被ban原因，如果为null则没有被ban
        /// </summary>
        public string ClientBanReason;

        /// <summary>
        /// 如果为非null或空则服务器个人使用到期后发给客户端的续费提示消息
        /// </summary>
        public string Tip;

        /// <summary>
        /// 服务器向客户端下达指令服务器api有可能返回此属性
        /// </summary>
        public ServerToClientCommandEntity[] ScCommands;


        /// <summary>
        /// 更新状态
        /// </summary>
        public UpdateDownloadEntity UpdateEntity;
    }

    public class DownloadNickInfo
    {
        public string Nick;

        /// <summary>
        /// Evaluated per nick; see ClientLicenseEntity for how HasOnlineLicense and the login-count
        /// limit are derived from these fields.
        /// </summary>
        public ClientLicenseEntity License;
    }
    public class DownloadShopInfo
    {
        public string MainNick;
        /// <summary>
        /// 店铺服务者签名密钥
        /// </summary>
        public string Ssk;
        
        /// <summary>
        /// Root ids of this shop's three catalog trees: robot rules, shortcuts and synonyms.
        /// </summary>
        public string RobotRuleCatalogRootId;
        public string ShortCutCatalogRootId;
        public string SynonymCatalogRootId;
    }
}
