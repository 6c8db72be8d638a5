/*
 * Sends an array of keys to the GetLicense endpoint through NetApiCaller and returns the typed
 * DownloadEntity, success state included, without inspecting it.
 */
using EaseTalk.Common;
using EaseTalk.Net.Core;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Api.License;

namespace EaseTalk.Net.Api
{
    class GetLicenseApi
    {
        public static DownloadEntity<GetLicenseApiDownEnt> GetLicense(string[] skeys)
        {
            return NetApiCaller.TransferData<string[], GetLicenseApiDownEnt>(
                ApiNameEnum.GetLicense,
                skeys);
        }
    }
}
