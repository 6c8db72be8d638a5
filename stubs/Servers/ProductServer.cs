// Stand-in for the product's own server, on loopback. It answers the client's envelope
// (POST /yy~: a password zip of "api=Name&{"json":UploadEntity}", answered by a password zip of a
// DownloadEntity or of "error=..."), the CMD sub-commands (ProductServer.Cmd.cs), the data sync
// (ProductServer.Sync.cs), the file transfer handler and the /download/ files (ProductServer.Files.cs),
// and the signed reports posted under /tellevan/ (ProductServer.Tellevan.cs). What it is sent
// is kept under its data dir, so a later call reads it back. Its licence answers always refuse.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Api;
using EaseTalkClientServerShare.Entity.Api.License;
using ErenLib;
using ErenLib.Misc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public partial class ProductServer
    {
        private const string ErrorPrefix = "error=";

        private static readonly JsonSerializer TypedReader = JsonSerializer.Create(new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
        });

        private readonly string _dataDir;
        private readonly object _lock = new object();
        private readonly string _statePath;
        private ServerState _state;

        public ProductServer(string dataDir)
        {
            _dataDir = dataDir;
            _statePath = Path.Combine(dataDir, "state.json");
            _state = File.Exists(_statePath)
                ? JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(_statePath, Encoding.UTF8))
                : new ServerState();
        }

        /// <summary>What the server keeps besides sync data and files.</summary>
        private class ServerState
        {
            public Dictionary<string, string> Roots = new Dictionary<string, string>();
            public Dictionary<string, ClientStartUploadEntity> Clients = new Dictionary<string, ClientStartUploadEntity>();
            public Dictionary<string, DateTime> LastLogin = new Dictionary<string, DateTime>();
            public Dictionary<string, DateTime> LastLogout = new Dictionary<string, DateTime>();
            public Dictionary<string, string> PubDbAccountOfShop = new Dictionary<string, string>();
            public Dictionary<string, ShortcutLockShareState> Locks = new Dictionary<string, ShortcutLockShareState>();
            public Dictionary<string, List<string>> MessagesToClient = new Dictionary<string, List<string>>();
            public Dictionary<string, List<string>> SensitiveWords = new Dictionary<string, List<string>>();
        }

        private class ShortcutLockShareState
        {
            public bool IsLocked;
            public string PartFn;
            public List<string> Log = new List<string>();
        }

        private void SaveState()
        {
            File.WriteAllText(_statePath, JsonConvert.SerializeObject(_state, Formatting.Indented), Encoding.UTF8);
        }

        public void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var path = req.Url.AbsolutePath;
            if (path.EndsWith("/yy~", StringComparison.OrdinalIgnoreCase) && req.HttpMethod == "POST")
            {
                HandleApi(ctx);
            }
            else if (path.EndsWith("tf/uploadfile2.ashx", StringComparison.OrdinalIgnoreCase))
            {
                HandleFileTransfer(ctx);
            }
            else if (req.QueryString["api"] == "DownloadKnowledge")
            {
                HandleDelete(ctx);
            }
            else if (path.StartsWith("/download/", StringComparison.OrdinalIgnoreCase))
            {
                HandleDownload(ctx);
            }
            else if (path.StartsWith("/tellevan/", StringComparison.OrdinalIgnoreCase) && req.HttpMethod == "POST")
            {
                HandleTellevanReport(ctx);
            }
            else
            {
                ctx.Response.StatusCode = 404;
            }
        }

        private void HandleApi(HttpListenerContext ctx)
        {
            byte[] body;
            using (var ms = new MemoryStream())
            {
                ctx.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string reply;
            try
            {
                var text = Zip.UnZipFromMemoryStream(new MemoryStream(body), ShareParams.Password);
                var amp = text.IndexOf('&');
                var apiName = text.Substring("api=".Length, amp - "api=".Length);
                var upload = (JObject)JObject.Parse(text.Substring(amp + 1))["json"];
                var data = upload["Data"];
                reply = Dispatch(ctx, (ApiNameEnum)Enum.Parse(typeof(ApiNameEnum), apiName), data);
            }
            catch (Exception ex)
            {
                reply = ErrorPrefix + ex.Message;
            }
            var bytes = Zip.ZipStringToByteArray(reply, ShareParams.Password, true, 6);
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static T Read<T>(JToken data)
        {
            return data == null || data.Type == JTokenType.Null ? default(T) : data.ToObject<T>(TypedReader);
        }

        private static string Ok<T>(T data)
        {
            return Util.SerializeWithTypeName(new DownloadEntity<T> { Data = data });
        }

        private static string Error(string message)
        {
            return ErrorPrefix + message;
        }

        private string Dispatch(HttpListenerContext ctx, ApiNameEnum api, JToken data)
        {
            lock (_lock)
            {
                switch (api)
                {
                    case ApiNameEnum.Timestamp:
                        return Ok(new TimestampEntity(DateTime.UtcNow.Ticks));
                    case ApiNameEnum.ClientStart:
                        return ClientStart(Read<ClientStartUploadEntity>(data));
                    case ApiNameEnum.CMD:
                    case ApiNameEnum.DownCommand:
                        return Cmd(ctx, Read<string[]>(data));
                    case ApiNameEnum.SynData:
                        return Ok(SynData((JArray)data));
                    case ApiNameEnum.SynCheck:
                        return Ok(SynCheck(Read<List<EaseTalkClientServerShare.Entity.Syn.SynCheckUploadEntity>>(data)));
                    case ApiNameEnum.ModifyPubDbAccount:
                        return Ok(ModifyPubDbAccount(Read<ModifyPubDbAccountUploadEntity>(data)));
                    case ApiNameEnum.Login:
                        return Ok(Login(Read<LoginUploadEntity>(data)));
                    case ApiNameEnum.Logout:
                        return Ok(Logout(Read<string[]>(data)));
                    case ApiNameEnum.WorkMode:
                        return Ok(new WorkModeDownloadEntity
                        {
                            License = RefusedLicense(),
                            OccupyQuotaUsersForExceed = new Dictionary<string, DateTime>(),
                        });
                    case ApiNameEnum.GetLicense:
                        return Ok(GetLicense(Read<string[]>(data)));
                    case ApiNameEnum.LoginAccount:
                    case ApiNameEnum.DownLoginAccount:
                        return Ok(LoginAccounts(Read<string[]>(data)));
                    case ApiNameEnum.DownSsk:
                    case ApiNameEnum.DownSSk:
                        return Ok((Read<string[]>(data) ?? new string[0]).Select(n => new SskDownloadEntity { MainNick = n, Ssk = null }).ToArray());
                    case ApiNameEnum.UpdateSoft:
                        return Ok(UpdateInfo());
                    case ApiNameEnum.DownRoot:
                    case ApiNameEnum.DownRootId:
                        return Ok(DownRoot(Read<DownRootIdUploadEntity>(data)));
                    case ApiNameEnum.ReportTopApiCallCount:
                        return Ok("");
                    default:
                        return Error("unknown api " + api);
                }
            }
        }

        /// <summary>The update on offer: the UpdateDownloadEntity (JSON) of update.json in the data dir; none, no update.</summary>
        private UpdateDownloadEntity UpdateInfo()
        {
            var path = Path.Combine(_dataDir, "update.json");
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<UpdateDownloadEntity>(File.ReadAllText(path, Encoding.UTF8))
                : new UpdateDownloadEntity { PatchVersion = 0, MinBaseVersion = 0, DeleteVersions = new int[0] };
        }

        private string ClientStart(ClientStartUploadEntity ent)
        {
            _state.Clients[ent.ClientId ?? ""] = ent;
            SaveState();
            return Ok(new TimestampEntity(DateTime.UtcNow.Ticks));
        }

        /// <summary>No nick ever gets a usable licence: every licence is expired and disabled.</summary>
        private static ClientLicenseEntity RefusedLicense()
        {
            return new ClientLicenseEntity
            {
                IsUseable = false,
                DisableReason = LicenseDisableEnum.Expire,
                DayLeft = 0,
                MaxLoginCount = 0,
            };
        }

        private static string MainPart(string nick)
        {
            var i = nick.IndexOf(':');
            return i < 0 ? nick : nick.Substring(0, i);
        }

        private LoginDownloadEntity Login(LoginUploadEntity up)
        {
            var nicks = (up.NickDatas ?? new UploadNickInfo[0]).Select(n => n.Nick).ToList();
            foreach (var n in nicks) _state.LastLogin[n] = DateTime.Now;
            SaveState();
            return new LoginDownloadEntity
            {
                NickDatas = nicks.Select(n => new DownloadNickInfo { Nick = n, License = RefusedLicense() }).ToArray(),
                ShopDatas = nicks.Select(MainPart).Distinct().Select(m => new DownloadShopInfo
                {
                    MainNick = m,
                    Ssk = null,
                    RobotRuleCatalogRootId = GetRoot(m, RootTypeEnum.RuleCatalog),
                    ShortCutCatalogRootId = GetRoot(m, RootTypeEnum.Shortcut),
                    SynonymCatalogRootId = GetRoot(m, RootTypeEnum.Synonym),
                }).ToArray(),
                SynJsons = new string[0],
                ScCommands = TakeMessages(nicks.Select(MainPart).Distinct()),
                UpdateEntity = UpdateInfo(),
            };
        }

        /// <summary>Command texts sent to the shops' clients (CMD XSendToClient), handed over once.</summary>
        private ServerToClientCommandEntity[] TakeMessages(IEnumerable<string> shops)
        {
            var list = new List<ServerToClientCommandEntity>();
            foreach (var shop in shops)
            {
                List<string> texts;
                if (!_state.MessagesToClient.TryGetValue(shop, out texts)) continue;
                list.AddRange(texts.Select(t => new ServerToClientCommandEntity { Name = CmdNameEnum.XSendToClient.ToString(), Value = t, Tag = shop }));
                _state.MessagesToClient.Remove(shop);
            }
            SaveState();
            return list.ToArray();
        }

        private string Logout(string[] nicks)
        {
            foreach (var n in nicks ?? new string[0]) _state.LastLogout[n] = DateTime.Now;
            SaveState();
            return "";
        }

        /// <summary>One entry per shop, holding no licence at all.</summary>
        private static GetLicenseApiDownEnt GetLicense(string[] nicks)
        {
            return new GetLicenseApiDownEnt
            {
                Licenses = (nicks ?? new string[0]).Select(MainPart).Distinct()
                    .Select(m => new GetLicenseApiDownEnt.OneShopLicense { TbMainAccount = m }).ToArray(),
            };
        }

        /// <summary>Main account to its logged-in accounts and their last logout time.</summary>
        private Dictionary<string, Dictionary<string, DateTime>> LoginAccounts(string[] nicks)
        {
            var d = new Dictionary<string, Dictionary<string, DateTime>>();
            foreach (var n in nicks ?? new string[0])
            {
                var m = MainPart(n);
                if (!d.ContainsKey(m)) d[m] = new Dictionary<string, DateTime>();
                DateTime t;
                d[m][n] = _state.LastLogout.TryGetValue(n, out t) ? t : DateTime.MinValue;
            }
            return d;
        }

        private string GetRoot(string dbAccount, RootTypeEnum type)
        {
            var key = dbAccount + "|" + type;
            string id;
            if (!_state.Roots.TryGetValue(key, out id))
            {
                id = Guid.NewGuid().ToString("N");
                _state.Roots[key] = id;
                SaveState();
            }
            return id;
        }

        private string DownRoot(DownRootIdUploadEntity up)
        {
            return GetRoot(up.DbAccount, up.RootType);
        }
    }
}
