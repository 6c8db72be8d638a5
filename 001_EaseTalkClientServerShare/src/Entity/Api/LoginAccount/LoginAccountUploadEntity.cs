/*
 * Upload payload that gives, for each TbMainAccount, the ClientLicenseTypeEnum that applies to it.
 */
using EaseTalkClientServerShare.Entity.Api.License;


namespace EaseTalkClientServerShare.Entity.Api.LoginAccount
{
    public class LoginAccountUploadEntity
    {
        public LoginAccountUploadNickInfo[] Infos;
    }

    public class LoginAccountUploadNickInfo
    {
        public string TbMainAccount;
        public ClientLicenseTypeEnum LicenseType;

    }
}
