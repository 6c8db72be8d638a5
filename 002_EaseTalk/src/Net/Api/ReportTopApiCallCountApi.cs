/*
 * Declares Upload, which takes call counts grouped under two levels of string keys; as written its
 * body is empty and returns at once.
 */
using ErenLib;
using EaseTalk.Common;
using EaseTalk.Net.Core;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using System.Collections.Concurrent;

namespace EaseTalk.Net.Api
{
    class ReportTopApiCallCountApi
    {
        public static void Upload(ConcurrentDictionary<string, ConcurrentDictionary<string, CallCountEntity>> data)
        {
        }
    }
}
