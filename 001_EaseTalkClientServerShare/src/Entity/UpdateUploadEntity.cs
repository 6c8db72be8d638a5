/*
 * Update request carrying a Version number, UploadNickInfo entries and an InstanceGuid.
 */
namespace EaseTalkClientServerShare.Entity
{
    public class UpdateUploadEntity
    {
        public int Version;
        public UploadNickInfo[] NickDatas;
        
        public string InstanceGuid;
    }

}
