using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.Db;
using EaseTalk.HttpSvr;
using EaseTalk.Net.Api;
using EaseTalk.Net.Core;
using EaseTalk.Net.FileTransfer;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Api;
using EaseTalkClientServerShare.Entity.Syn;
using ErenLib;
using ErenLib.Misc;
using Servers;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The link to the product server, against stubs/Servers started in-process on a free
    /// loopback port (Params.Server points at it; the first use waits for the clock handshake),
    /// and the local HTTP endpoint.
    /// </summary>
    [Collection("ProductServer")]
    public class NetTests
    {
        private static readonly Lazy<ServerHost> _server = new Lazy<ServerHost>(() =>
        {
            var host = ServerHost.Start(FreePort(), Path.Combine(Path.GetTempPath(), "easetalk-net-" + Guid.NewGuid().ToString("N")));
            Params.Server = Params.RealServer = "127.0.0.1:" + host.Port;
            ClientTimestamp.Init();
            var t0 = DateTime.Now;
            while (MyStringConverter.CommuId == null && (DateTime.Now - t0).TotalSeconds < 30) Thread.Sleep(50);
            return host;
        });

        internal static ServerHost Server => _server.Value;

        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static string NewAccount(string tag) => "net-" + tag + "-" + Guid.NewGuid().ToString("N");

        private static OptionEntity NewOption(string acc, string name, string value)
        {
            var o = EntityHelper.Create<OptionEntity>(acc);
            o.Name = name;
            o.Value = value;
            return o;
        }

        [Fact]
        public void ClockHandshakeSetsTheLinkKeysAndTheServerClock()
        {
            Assert.NotNull(Server);
            Assert.NotNull(MyStringConverter.CommuId);
            Assert.Equal(32, MyStringConverter.CsKey.Length);
            Assert.Equal(16, MyStringConverter.CsIv.Length);
            Assert.True(Math.Abs(ClientTimestamp.SyncTimestampGmt - DateTime.UtcNow.Ticks) < TimeSpan.FromMinutes(1).Ticks);
            // Sync ticks are even, record ticks odd and later.
            Assert.Equal(0, ClientTimestamp.SyncTimestampGmt % 2);
            Assert.Equal(1, ClientTimestamp.RecordTimestampGmt % 2);
        }

        [Fact]
        public void TwoClientsMeetThroughTheServerAndTheSyncStateChecksOk()
        {
            Assert.NotNull(Server);
            var acc = NewAccount("syn");
            AccountHelper.TestAddedDbAccount.Add(acc);
            DbSyner.IsSynReady = true;

            // Client A saves a record and syncs it up.
            var mine = NewOption(acc, "font", "12");
            DbHelper.SaveOneRecord(mine);
            Assert.True(DbSyner.Sync(false));

            // Client B (another install, same account) gets it from the server and sends its own.
            List<SynDownloadEntity> downs;
            Assert.True(SynDataApi.Transfer(new List<SynUploadEntity>
            {
                new SynUploadEntity { DbAccount = acc, DataList = new List<EaseTalkEntityBase>(), ServerSynTick = 0 }
            }, out downs));
            var atB = downs.Single().DeserializeEntities().Cast<OptionEntity>().Single();
            Assert.Equal(mine.EntityId, atB.EntityId);
            Assert.Equal("12", atB.Value);

            var theirs = NewOption(acc, "color", "red");
            theirs.ModifyTick = ClientTimestamp.RecordTimestampGmt;
            Assert.True(SynDataApi.Transfer(new List<SynUploadEntity>
            {
                new SynUploadEntity { DbAccount = acc, DataList = new List<EaseTalkEntityBase> { theirs }, ServerSynTick = downs.Single().ServerSynTick }
            }, out downs));

            // Client A's next sync brings B's record into its store.
            Assert.True(DbSyner.Sync(false));
            Assert.Equal("red", DbHelper.FindFirstById<OptionEntity>(theirs.EntityId, acc).Value);

            // Both sides agree: the server's tick and undeleted count match the client's.
            var check = new List<SynCheckUploadEntity>
            {
                new SynCheckUploadEntity { DbAccount = acc, MaxDbAccountServerSynTime = DbSyner.SynParams.GetLastSynTime(acc), ClientUnDeleteCount = DbHelper.GetCurrentMaxRowId(acc) }
            };
            List<SynCheckDownloadEntity> checkDowns;
            Assert.True(SynCheckApi.Transfer(check, out checkDowns));
            Assert.Equal(2, checkDowns.Single().UnDeleteRecordCount);
            var state = (Dictionary<string, SynCheckEnum>)typeof(SynStateChecker)
                .GetMethod("CheckInner", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { CheckOccasionEnum.Manual, new HashSet<string> { acc }, 0 });
            Assert.Equal(SynCheckEnum.Ok, state[acc]);
        }

        [Fact]
        public void ReSyncAfterResetDownloadsTheAccountAgain()
        {
            Assert.NotNull(Server);
            var acc = NewAccount("resyn");
            AccountHelper.TestAddedDbAccount.Add(acc);
            DbSyner.IsSynReady = true;
            var o = NewOption(acc, "size", "3");
            DbHelper.SaveOneRecord(o);
            Assert.True(DbSyner.Sync(false));
            var synced = DbSyner.SynParams.GetLastSynTime(acc);
            Assert.True(synced > 0);

            Assert.True(DbSyner.ReSynDataFromServer());
            Assert.Equal(synced, DbSyner.SynParams.GetLastSynTime(acc));

            // With sync switched off nothing is sent.
            DbSyner.IsSynReady = false;
            try
            {
                Assert.False(DbSyner.Sync(false));
            }
            finally
            {
                DbSyner.IsSynReady = true;
            }
        }

        [Fact]
        public void LoginLogoutAndLicenceLookUpsNeverGiveAUsableLicence()
        {
            Assert.NotNull(Server);
            var nicks = new List<string> { "netshop", "netshop:cs1" };
            DownCommandApi.SendToClientSafe("netshop", "hello");
            LoginDownloadEntity login;
            Assert.True(LoginApi.Login(nicks, out login));
            Assert.Equal("hello", login.ScCommands.Single().Value);
            Assert.Equal(nicks, login.NickDatas.Select(n => n.Nick).ToList());
            Assert.All(login.NickDatas, n => Assert.False(n.License.IsUseable || n.License.HasOnlineLicense));
            Assert.False(string.IsNullOrEmpty(login.ShopDatas.Single().ShortCutCatalogRootId));

            var work = WorkModeApi.WorkModeWatch("netshop:cs1", WorkModeEnum.Assist);
            Assert.False(work.License.IsUseable);

            var lic = GetLicenseApi.GetLicense(nicks.ToArray());
            Assert.True(lic.IsOk());
            var shop = lic.Data.Licenses.Single();
            Assert.Equal("netshop", shop.TbMainAccount);
            Assert.Null(shop.OnlineLicense);
            Assert.Null(shop.ZskfShopLicense);
            Assert.Empty(shop.ZskfPersonalLicenses);

            Assert.True(LogoutApi.Do(new[] { "netshop:cs1", " " }));
            var accounts = DownLoginAccountApi.GetLoginAccounts(new[] { "netshop:cs1" });
            Assert.True(accounts.IsOk());
            Assert.True(accounts.Data["netshop"]["netshop:cs1"] > DateTime.Now.AddMinutes(-1));
        }

        [Fact]
        public void DefaultRootsUpdateCheckAndShopDataSharing()
        {
            Assert.NotNull(Server);
            var acc = NewAccount("root");
            var shortcutRoot = DownRootApi.DownRoot(typeof(ShortcutCatalogEntity), acc);
            Assert.False(string.IsNullOrEmpty(shortcutRoot));
            Assert.Equal(shortcutRoot, DownRootApi.DownRoot(typeof(ShortcutCatalogEntity), acc));
            Assert.NotEqual(shortcutRoot, DownRootApi.DownRoot(typeof(SynonymCatalogEntity), acc));

            var update = UpdateSoftApi.Fetch();
            Assert.True(update.IsOk());
            Assert.Equal(0, update.Data.PatchVersion);

            // A shop joins a public account that another install already filled.
            var pub = NewAccount("pub");
            var shared = NewOption(pub, "greeting", "hi");
            shared.ModifyTick = ClientTimestamp.RecordTimestampGmt;
            List<SynDownloadEntity> downs;
            Assert.True(SynDataApi.Transfer(new List<SynUploadEntity>
            {
                new SynUploadEntity { DbAccount = pub, DataList = new List<EaseTalkEntityBase> { shared }, ServerSynTick = 0 }
            }, out downs));
            Assert.Null(ModifyPubDbAccountApi.Transfer(new ModifyPubDbAccountUploadEntity { PubDbAccount = pub, TbMainNicks = new[] { "netshop2" } }));
            Assert.Equal("hi", DbHelper.FindFirstById<OptionEntity>(shared.EntityId, pub).Value);
        }

        [Fact]
        public void UploadedFileDownloadsAndIsGoneAfterDelete()
        {
            Assert.NotNull(Server);
            var dir = Path.Combine(Path.GetTempPath(), "easetalk-net-files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var src = Path.Combine(dir, "kimg.jpg");
            File.WriteAllBytes(src, new byte[] { 1, 2, 3, 250 });

            Assert.True(FileUploader.Upload(src, TransferFileTypeEnum.Knowledge));
            Assert.True(DownCommandApi.IsImageExistOnServer("kimg.jpg", TransferFileTypeEnum.Knowledge.ToString()));
            var back = Path.Combine(dir, "back.jpg");
            Assert.True(FileDownloader.Download(back, TransferFileTypeEnum.Knowledge, "kimg.jpg"));
            Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(back));

            Assert.True(ServerFileDeleter.Delete(src, TransferFileTypeEnum.Knowledge));
            Assert.False(FileDownloader.Download(back, TransferFileTypeEnum.Knowledge, "kimg.jpg"));
            Assert.False(File.Exists(back));
        }

        [Fact]
        public void LockedShortcutPackRoundTripsAndUnlockOffersItBack()
        {
            Assert.NotNull(Server);
            var shop = "netlockshop";
            var plain = Path.Combine(Path.GetTempPath(), "net-lock-" + Guid.NewGuid().ToString("N") + ".ex");
            File.WriteAllText(plain, "shortcuts");
            var partFn = EaseTalkClientServerShare.ShortcutLockShare.PartFnHelper.CreatePartFn(shop, DateTime.Now, 1, "abc123");

            Assert.Null(FileUploader.ZipAndUploadShortcutFile(shop + ":cs1", plain, partFn, true, shop));
            var state = DownCommandApi.GetServerLockState(shop);
            Assert.True(state.IsLocked);
            Assert.Equal(partFn, state.PartFn);

            var unzipped = FileDownloader.DownloadAndUnzipLockedShortcutFile(shop, partFn);
            Assert.Equal("shortcuts", File.ReadAllText(unzipped));

            bool? needBackup;
            string backupFn;
            Assert.Null(DownCommandApi.TurnUnLock(shop + ":cs1", out needBackup, out backupFn, shop));
            Assert.True(needBackup);
            Assert.Equal(partFn, backupFn);
            Assert.False(DownCommandApi.GetServerLockState(shop).IsLocked);
            string error;
            Assert.Equal(new[] { partFn }, DownCommandApi.GetAllShortcutBackups(shop, out error));
            Assert.Contains("unlock", DownCommandApi.GetShortcutLockLog(shop));
        }

        [Fact]
        public void EnvelopeIsAPasswordZipOfApiAndTypedJsonAndErrorsDecodeToError()
        {
            var encode = typeof(NetApiCaller).GetMethod("UpDataToByteArray", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(typeof(string[]));
            var bytes = (byte[])encode.Invoke(null, new object[] { new[] { "a" }, ApiNameEnum.Logout });
            Assert.ThrowsAny<Exception>(() => Zip.UnZipFromMemoryStream(new MemoryStream(bytes), "wrong"));
            var text = Zip.UnZipFromMemoryStream(new MemoryStream(bytes), ShareParams.Password);
            Assert.StartsWith("api=Logout&{\"json\":{\"$type\":\"EaseTalkClientServerShare.Entity.UploadEntity`1[[System.String[], mscorlib]], EaseTalkClientServerShare\"", text);
            Assert.Contains("\"Version\":90503", text);

            var decode = typeof(NetApiCaller).GetMethod("DecodeDownloadEntity", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(typeof(string));
            var err = (DownloadEntity<string>)decode.Invoke(null, new object[] { Zip.ZipStringToByteArray("error=no such nick", ShareParams.Password, true, 6) });
            Assert.False(err.IsOk());
            Assert.Equal("no such nick", err.Error);
            Assert.Null(err.Data);
            var ok = (DownloadEntity<string>)decode.Invoke(null, new object[] { Zip.ZipStringToByteArray(Util.SerializeWithTypeName(new DownloadEntity<string> { Data = "x" }), ShareParams.Password, true, 6) });
            Assert.True(ok.IsOk());
            Assert.Equal("x", ok.Data);
        }

        [Fact]
        public void MoreThanAThousandCallsInTenMinutesAreRefusedUntilTheWindowEnds()
        {
            Assert.NotNull(Server);
            var start = typeof(NetApiCaller).GetField("_checkAttackStartTime", BindingFlags.NonPublic | BindingFlags.Static);
            var count = typeof(NetApiCaller).GetField("_callCount", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                start.SetValue(null, DateTime.Now);
                count.SetValue(null, 1000);
                var refused = TimestampApi.Down();
                Assert.Equal("检测到疑似攻击行为", refused.Error);

                // Ten minutes later the count starts again.
                start.SetValue(null, DateTime.Now.AddMinutes(-11));
                Assert.True(TimestampApi.Down().IsOk());
                Assert.Equal(0, (int)count.GetValue(null));
            }
            finally
            {
                start.SetValue(null, DateTime.MinValue);
                count.SetValue(null, 0);
            }
        }

        [Fact]
        public void LocalHttpServerAnswersPreflightAndReportsAMissingHandlerAsJson()
        {
            MyHttpServer.Settings.Port = FreePort();
            MyHttpServer.Start();
            try
            {
                var url = "http://localhost:" + MyHttpServer.Settings.Port + "/";
                var req = (HttpWebRequest)WebRequest.Create(url + "LoginAPI");
                req.Method = "OPTIONS";
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var r = new StreamReader(resp.GetResponseStream()))
                {
                    Assert.Equal("{\"errDesc\":null,\"data\":\"yes\"}", r.ReadToEnd());
                }

                using (var wc = new WebClient())
                {
                    var json = wc.DownloadString(url + "NoSuchAPI?RequestAction=Get");
                    Assert.DoesNotContain("\"errDesc\":null", json);
                    Assert.Contains("\"data\":null", json);
                }
            }
            finally
            {
                MyHttpServer.Stop();
            }
        }

        [Fact]
        public void LocalHttpServerServesAFileThatAnotherReaderHoldsOpen()
        {
            var path = Path.Combine(MyHttpServer.Settings.RootDir, "held-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, "held");
            MyHttpServer.Settings.Port = FreePort();
            MyHttpServer.Start();
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var wc = new WebClient())
                {
                    Assert.Equal("held", wc.DownloadString("http://localhost:" + MyHttpServer.Settings.Port + "/" + Path.GetFileName(path)));
                }
            }
            finally
            {
                MyHttpServer.Stop();
                File.Delete(path);
            }
        }

        /// <summary>Sends one request (a POST when body is given) to a loopback listener and hands back what read made of it.</summary>
        private static T ReadRequest<T>(string pathAndQuery, string contentType, string body, Func<HttpListenerContext, T> read)
        {
            var url = "http://127.0.0.1:" + FreePort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            try
            {
                var result = System.Threading.Tasks.Task.Run(() =>
                {
                    var ctx = listener.GetContext();
                    try
                    {
                        return read(ctx);
                    }
                    finally
                    {
                        ctx.Response.Close();
                    }
                });
                using (var wc = new WebClient())
                {
                    if (body == null)
                    {
                        wc.DownloadString(url + pathAndQuery);
                    }
                    else
                    {
                        wc.Headers[HttpRequestHeader.ContentType] = contentType;
                        wc.UploadString(url + pathAndQuery, body);
                    }
                }
                return result.Result;
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void MultipartFormFieldsAndFilesAreRead()
        {
            var body = "--XyZ\r\n" +
                "Content-Disposition: form-data; name=\"RequestAction\"\r\n\r\n" +
                "Get\r\n" +
                "--XyZ\r\n" +
                "Content-Disposition: form-data; name=\"pic\"; filename=\"a.txt\"\r\n" +
                "Content-Type: text/plain\r\n\r\n" +
                "first\r\n" +
                "--XyZ\r\n" +
                "Content-Disposition: form-data; name=\"pic\"; filename=\"b.txt\"\r\n" +
                "Content-Type: text/plain\r\n\r\n" +
                "second\r\n" +
                "--XyZ--\r\n";
            var read = ReadRequest("upload", "multipart/form-data; boundary=XyZ", body, ctx =>
            {
                using (var data = new HttpNameValueCollection(ref ctx))
                {
                    var file = data.Files["pic"];
                    return new[] { data.Query["RequestAction"], file.ClientFileName, file.ContentType, File.ReadAllText(file.CachedFileName) };
                }
            });
            // A second file under the same input name takes the place of the first.
            Assert.Equal(new[] { "Get", "b.txt", "text/plain", "second" }, read);
        }

        [Fact]
        public void UploadDataWithNestedObjectsAndNullsIsCollected()
        {
            var json = "{\"Nick\":\"shop\",\"Memo\":null,\"Order\":{\"Tid\":3001},\"Tags\":[\"a\"]}";
            var query = "upload?UploadData=" + Uri.EscapeDataString(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json)));
            var coll = ReadRequest(query, null, null, ctx => new RequestData(ctx).UploadDataCollection);
            Assert.Equal("shop", coll["Nick"]);
            Assert.Null(coll["Memo"]);
            Assert.Equal("3001", coll["Tid"]);
        }
    }
}
