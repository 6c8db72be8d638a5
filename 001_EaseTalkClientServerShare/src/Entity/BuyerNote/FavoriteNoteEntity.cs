/*
 * Synced entity holding note text and its Creator name; it has no logic.
 */
using ErenLib.Db.Sqlite;

namespace EaseTalkClientServerShare.Entity.BuyerNote
{
    /// <summary>
    /// 收藏(对客服)备注
    /// </summary>
    public class FavoriteNoteEntity:EaseTalkEntityBase
    {
        public string Note { get; set; }

        public string Creator { get; set; }
    }
}
