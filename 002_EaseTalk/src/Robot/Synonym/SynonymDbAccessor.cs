/*
 * Starts building a SynonymDbAccessor for the given account on a long-running background task via
 * TaskEx2.RunLong, keeping no reference here.
 */
using EaseTalk.Common.TreeviewHelper;
using EaseTalkClientServerShare.Entity;
using Newtonsoft.Json;
using ErenLib.Extensions;
namespace EaseTalk.Robot.Synonym
{
    partial class SynonymDbAccessor:TreeDbAccessor
    {
        public static void CreateInBackground(string dbAccount)
        {
            string dbAcocunt = dbAccount;
            TaskEx2.RunLong(() => { new SynonymDbAccessor(dbAcocunt); });
        }
    }

}
