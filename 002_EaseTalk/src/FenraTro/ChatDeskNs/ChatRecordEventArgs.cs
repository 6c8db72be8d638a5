/*
 * Empty event arguments; raising the event carries no data.
 */
using System;
using EaseTalk.HistoryChatRecord;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    public class ChatRecordEventArgs : EventArgs
    {
        public ChatRecordEventArgs() { }
    }
}
