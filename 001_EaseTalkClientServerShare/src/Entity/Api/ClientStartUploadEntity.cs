/*
 * Plain field bag: byte arrays IV and Key, plus CommuGuid and ClientId strings.
 */
namespace EaseTalkClientServerShare.Entity.Api
{
    public class ClientStartUploadEntity
    {
        public byte[] IV;
        public byte[] Key;
        public string CommuGuid;

        public string ClientId;
    }
}
