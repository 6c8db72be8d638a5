// The data sync of the product server stand-in. Each DB account keeps its records (the entity
// JSON as sent; a record is replaced only by a newer ModifyTick) with the server tick at which they were stored; a client
// sends its changes and the server tick it had reached, and gets back what is newer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Api;
using EaseTalkClientServerShare.Entity.Syn;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public partial class ProductServer
    {
        private class SynRecord
        {
            public string EntityId;
            public long ModifyTick;
            public bool IsDeleted;
            public long ServerTick;
            public string Json;
        }

        private long _lastServerTick;

        private long NextServerTick()
        {
            _lastServerTick = Math.Max(_lastServerTick + 1, DateTime.UtcNow.Ticks);
            return _lastServerTick;
        }

        private string SynPath(string dbAccount)
        {
            return Path.Combine(_dataDir, "sync", Safe(dbAccount) + ".json");
        }

        private static string Safe(string name)
        {
            name = name ?? "";
            foreach (var c in Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':' })) name = name.Replace(c, '_');
            return name == "." || name == ".." ? "_" : name;
        }

        private Dictionary<string, SynRecord> LoadRecords(string dbAccount)
        {
            var path = SynPath(dbAccount);
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, SynRecord>>(File.ReadAllText(path, Encoding.UTF8))
                : new Dictionary<string, SynRecord>();
        }

        private void SaveRecords(string dbAccount, Dictionary<string, SynRecord> records)
        {
            var path = SynPath(dbAccount);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(records), Encoding.UTF8);
        }

        /// <summary>
        /// Stores each uploaded entity unless the server holds a newer one, then answers each account
        /// with the records stored after the client's ServerSynTick (at most MaxDownloadRecordCount,
        /// oldest first; ServerSynTick is the tick of the last one sent).
        /// </summary>
        private List<SynDownloadEntity> SynData(JArray ups)
        {
            var downs = new List<SynDownloadEntity>();
            foreach (JObject up in ups)
            {
                var dbAccount = (string)up["DbAccount"];
                var clientTick = (long)up["ServerSynTick"];
                var records = LoadRecords(dbAccount);
                var list = up["DataList"] as JArray ?? new JArray();
                foreach (JObject ent in list)
                {
                    var id = (string)ent["EntityId"];
                    var modifyTick = (long)ent["ModifyTick"];
                    SynRecord old;
                    if (records.TryGetValue(id, out old) && old.ModifyTick >= modifyTick) continue;
                    records[id] = new SynRecord
                    {
                        EntityId = id,
                        ModifyTick = modifyTick,
                        IsDeleted = (bool?)ent["IsDeleted"] ?? false,
                        ServerTick = NextServerTick(),
                        Json = ent.ToString(Formatting.None),
                    };
                }
                if (list.Count > 0) SaveRecords(dbAccount, records);
                var newer = records.Values.Where(r => r.ServerTick > clientTick).OrderBy(r => r.ServerTick)
                    .Take(ShareParams.MaxDownloadRecordCount).ToList();
                downs.Add(new SynDownloadEntity
                {
                    DbAccount = dbAccount,
                    DataList = newer.Select(r => r.Json).ToList(),
                    ServerSynTick = newer.Count > 0 ? newer.Last().ServerTick : Math.Max(clientTick, MaxServerTick(records)),
                });
            }
            return downs;
        }

        private static long MaxServerTick(Dictionary<string, SynRecord> records)
        {
            return records.Count == 0 ? 0 : records.Values.Max(r => r.ServerTick);
        }

        private List<SynCheckDownloadEntity> SynCheck(List<SynCheckUploadEntity> ups)
        {
            return (ups ?? new List<SynCheckUploadEntity>()).Select(up =>
            {
                var records = LoadRecords(up.DbAccount);
                return new SynCheckDownloadEntity
                {
                    DbAccount = up.DbAccount,
                    MaxDbAccountServerTimestamp = MaxServerTick(records),
                    UnDeleteRecordCount = records.Values.Count(r => !r.IsDeleted),
                    IsAllowRedownAll = true,
                    IsServerAllowSynCheck = true,
                };
            }).ToList();
        }

        /// <summary>
        /// Moves the shops onto the shared (public) DB account and sends back all of its records.
        /// </summary>
        private ModifyPubDbAccountDownloadEntity ModifyPubDbAccount(ModifyPubDbAccountUploadEntity up)
        {
            foreach (var nick in up.TbMainNicks ?? new string[0])
            {
                _state.PubDbAccountOfShop[nick] = up.PubDbAccount;
            }
            SaveState();
            return new ModifyPubDbAccountDownloadEntity
            {
                IsOk = true,
                SynJsons = LoadRecords(up.PubDbAccount).Values.OrderBy(r => r.ServerTick).Select(r => r.Json).ToArray(),
            };
        }
    }
}
