using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.Db;
using EaseTalk.Net.Api;
using EaseTalk.Net.Core;
using EaseTalk.QnOcr;
using EaseTalk.Robot.Rule.QaCiteTableV2;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Api;
using Newtonsoft.Json;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The jobs that join the program to its server as sellers are detected: the login and its
    /// download, a new install's first sync, the shop data share, and rules that arrive by sync.
    /// Against stubs/Servers in-process (NetTests.Server), whose licence answers refuse every nick.
    /// Every test works under its own new shop.
    /// </summary>
    [Collection("ProductServer")]
    public class ServerLinkTests
    {
        private static string NewShop(string tag) => "link" + tag + Guid.NewGuid().ToString("N").Substring(0, 10);

        private static ConcurrentDictionary<string, DateTime> SeenSellers => (ConcurrentDictionary<string, DateTime>)typeof(DeskScanner)
            .GetField("_sellerSeenTimes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>Runs the action while the seller's chat window is seen, as the desk scanner records it.</summary>
        private static void WhileDetected(string seller, Action action)
        {
            SeenSellers[seller] = DateTime.Now;
            try
            {
                action();
            }
            finally
            {
                SeenSellers.TryRemove(seller, out _);
            }
        }

        /// <summary>Another install sends the record to the server.</summary>
        private static void UploadFromAnotherInstall(EaseTalkEntityBase ent)
        {
            ent.ModifyTick = ClientTimestamp.RecordTimestampGmt;
            Assert.True(SynDataApi.Transfer(new List<SynUploadEntity>
            {
                new SynUploadEntity { DbAccount = ent.DbAccount, DataList = new List<EaseTalkEntityBase> { ent }, ServerSynTick = 0 }
            }, out _));
        }

        private static OptionEntity NewOption(string acc, string name, string value)
        {
            var o = EntityHelper.Create<OptionEntity>(acc);
            o.Name = name;
            o.Value = value;
            return o;
        }

        private static RobotRuleEntityV2 Reload(RobotRuleEntityV2 r) => RobotV2.RobotRuleEntityV2Ex.LoadEntity(r.DbAccount).Single(x => x.EntityId == r.EntityId);

        [Fact]
        public void ADetectedSellerLogsInAndItsV2RulesAreConvertedOnce()
        {
            Assert.NotNull(NetTests.Server);
            DbSyner.IsSynReady = true;
            var seller = NewShop("login") + ":cs1";
            var acc = AccountHelper.GetDbAccountBySeller(seller);
            var rule = EntityHelper.Create<RobotRuleEntityV2>(acc);
            rule.Intention = "发货";
            rule.PatternsJson = JsonConvert.SerializeObject(new List<RuleKeyword[]> { new[] { new RuleKeyword { Keyword = "发货" } } });
            rule.AnswersJson = JsonConvert.SerializeObject(new[] { "今天发" });
            DbHelper.SaveRecords(rule);

            WhileDetected(seller, () =>
            {
                // The login's licences are all refused; the download is handed on all the same.
                Assert.True(DbSyner.Sync(false));
                Assert.Equal("今天发", JsonConvert.DeserializeObject<List<AnswerWithImage>>(Reload(rule).AnswersJsonV3).Single().Answer);
                Assert.True(Params.Robot.HadConvertV2RuleToV3(acc));

                // The same sellers do not log in again, and the account is not converted again.
                rule.AnswersJsonV3 = null;
                DbHelper.SaveRecords(rule);
                Assert.True(DbSyner.Sync(false));
                Assert.Null(Reload(rule).AnswersJsonV3);
            });
        }

        [Fact]
        public void ANewInstallsFirstSyncReceivesItsShopsData()
        {
            Assert.NotNull(NetTests.Server);
            DbSyner.IsSynReady = true;
            var seller = NewShop("new") + ":cs1";
            var shared = NewOption(AccountHelper.GetPublicDbAccount(seller), "greeting", "hi");
            var own = NewOption(AccountHelper.GetPrivateDbAccount(seller), "font", "12");
            UploadFromAnotherInstall(shared);
            UploadFromAnotherInstall(own);

            WhileDetected(seller, () => Assert.True(DbSyner.Sync(false)));

            // The shop's records and the seller's own both come down.
            Assert.Equal("hi", DbHelper.FindFirstById<OptionEntity>(shared.EntityId, shared.DbAccount).Value);
            Assert.Equal("12", DbHelper.FindFirstById<OptionEntity>(own.EntityId, own.DbAccount).Value);
        }

        [Fact]
        public void AShareAddIsRecordedForTheShopsSent()
        {
            Assert.NotNull(NetTests.Server);
            var master = NewShop("master");
            var joining = NewShop("join");
            var other = NewShop("other");
            var pub = master.ToPubDbAccountThatReferTo();

            Assert.Null(ModifyPubDbAccountApi.Transfer(new ModifyPubDbAccountUploadEntity
            {
                PubDbAccount = pub,
                TbMainNicks = new[] { joining },
                OtherMainNicks = new[] { other },
            }));

            Assert.Equal(pub, AccountHelper.GetDbAccount(joining + ":cs1"));
            Assert.NotEqual(pub, AccountHelper.GetDbAccount(other));
        }

        [Fact]
        public void ARuleThatArrivesBySyncAnswers()
        {
            Assert.NotNull(NetTests.Server);
            DbSyner.IsSynReady = true;
            var acc = AccountHelper.GetDbAccount(NewShop("rule"));
            AccountHelper.TestAddedDbAccount.Add(acc);
            Assert.Empty(CiteTableManagerV2.GetAnswersForCustomer("什么时候发货", acc));

            var rule = EntityHelper.Create<RobotRuleEntityV2>(acc);
            rule.Intention = "发货";
            rule.SetQuestions(new List<string> { "什么时候发货" });
            rule.SetAnswersV3(new List<AnswerWithImage> { new AnswerWithImage { Answer = "今天发" } });
            UploadFromAnotherInstall(rule);
            Assert.True(DbSyner.Sync(false));

            Assert.Equal("今天发", CiteTableManagerV2.GetAnswersForCustomer("什么时候发货", acc).Single().AnswerWithImg.Answer);
        }
    }
}
