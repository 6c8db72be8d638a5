namespace EaseTalk.AssistWindow
{
    /// <summary>
    /// Names of the local files (SeriableObject stores under the data folder) that keep data of
    /// the assist window across runs.
    /// </summary>
    static partial class ImportantLocalFileConstHelper
    {
        public const string KnowledgeItemClickCountDictStoreFolda = "KnowledgeItemClickCountDict";
    }
}
