/*
 * Plain payload pairing a DbAccount string with a RootTypeEnum value; it has no logic.
 */
namespace EaseTalkClientServerShare.Entity.Api
{
    public class DownRootIdUploadEntity
    {
        public string DbAccount;
        public RootTypeEnum RootType;
    }
}
