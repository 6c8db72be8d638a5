/*
 * Synced note about a buyer whose record time falls back to the entity's ModifyTick when no real
 * time is set.
 */
using System;
using ErenLib;

using ErenLib.Db.Sqlite;

namespace EaseTalkClientServerShare.Entity.BuyerNote
{
    public class BuyerNoteEntity:EaseTalkEntityBase
    {
        public string Note { get; set; }

        public string BuyerMainNick { get; set; }

        public string Recorder { get; set; }

        private DateTime _recordTime;


        public DateTime RecordTime
        {
            get
            {
                // A default or pre-2013 value counts as unset. The fallback reads ModifyTick as
                // DateTime ticks and adds 8 hours, so ticks for 00:00 give 08:00.
                if (_recordTime.Year < 2013)
                {
                    return  new DateTime(this.ModifyTick).AddHours(8);
                }
                return _recordTime;
            }
            set { _recordTime = value; }
        }
    }
}
