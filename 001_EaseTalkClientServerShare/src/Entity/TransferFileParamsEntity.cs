
/*
 * Parameters of one file transfer: timestamp, client id, version, file type, file name and
 * operation type.
 */
namespace EaseTalkClientServerShare.Entity
{
    public class TransferFileParamsEntity
    {
        public long Timestamp;
        public string ClientId;
        public int Version;
        public TransferFileTypeEnum FileType;
        public string FileName;
        public TransferFileOpTypeEnum OpType;
    }
}
