/*
 * Update instructions: a patch with its version, URL and size, the minimum base it applies to, a
 * full base download with its size, a tip, and versions to delete.
 */
namespace EaseTalkClientServerShare.Entity
{
    public class UpdateDownloadEntity
    {
        /// <summary>
        /// 强制立即更新，一般针对公告被篡改的情况
        /// </summary>
        public bool IsForceUpdate;

        public int PatchVersion;
        public string PatchUrl;
        public int PatchSize;
        public string Tip;

        /// <summary>
        /// 可以对此版本进行打补丁的基础版本
        /// </summary>
        public int MinBaseVersion;
        public string BaseVersionDownloadUrl;
        public int BaseSize;

        /// <summary>
        /// With the default of 0, the bound matches no version at or above 0.
        /// </summary>
        public int DeleteVersionLessThan = 0;

        public int[] DeleteVersions;
    }
}
