/*
 * Request naming a PubDbAccount together with the TbMainNicks and OtherMainNicks it applies to.
 */
namespace EaseTalkClientServerShare.Entity.Api
{
    public class ModifyPubDbAccountUploadEntity
    {
        public string PubDbAccount;
        public string[] TbMainNicks;
        /// <summary>
        /// 需要修改的非淘宝账号，由账号概况系统决定
        /// </summary>
        public string[] OtherMainNicks;
    }
}
