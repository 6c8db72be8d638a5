/*
 * Down requests the server timestamp by sending an empty string to the Timestamp endpoint.
 * DownAsync wraps that same call in TaskEx.Run and returns the task.
 */
using ErenLib.Extensions;
using EaseTalk.Net.Core;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using System.Threading.Tasks;

namespace EaseTalk.Net.Api
{
    public class TimestampApi
    {
        public static DownloadEntity<TimestampEntity> Down()
        {
            var downent = NetApiCaller.TransferData<string, TimestampEntity>(
               ApiNameEnum.Timestamp,
               "");
            return downent;
        }

        public static Task<DownloadEntity<TimestampEntity>> DownAsync()
        {
            // The blocking Down call runs inside the task, so awaiting this does not hold the
            // caller's thread.
            return TaskEx.Run(() => Down());
        }
    }
}
