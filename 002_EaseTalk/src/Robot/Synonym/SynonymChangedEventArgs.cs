/*
 * Change-event data for a synonym record that can report whether its meaning or content changed.
 */
using EaseTalkClientServerShare.Entity;

using EaseTalk.Common;

namespace EaseTalk.Robot.Synonym
{
    public class SynonymChangedEventArgs : DbRecordChangedEventArgs<SynonymEntity>
    {
        public SynonymChangedEventArgs(DbRecordChangedEventArgs a) : base(a) { }
        public bool IsMeaningOrContentChanged
        {
            get
            {
                // With PreState null, each side is true unless that entity field is itself null.
                return PreState?.Meaning != Entity.Meaning || PreState?.Content != Entity.Content;
            }
        }
    }
}
