using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EaseTalk.AssistWindow.Widget.Right.ShortCut;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.TreeviewHelper;
using EaseTalk.Net.Api;
using EaseTalk.Net.FileTransfer;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Core;
using EaseTalkClientServerShare.ShortcutLockShare;
using ErenLib.Extensions;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The shop's shortcut phrases: the team set written out by ExporterV3 (as backup and lock
    /// pack) and read back by the importers into the tree store. Every test works on new shops.
    /// </summary>
    public class ShortcutTests
    {
        /// <summary>A new seller whose team and personal trees have their roots.</summary>
        private static string NewShop(string tag)
        {
            var seller = "sc" + tag + Guid.NewGuid().ToString("N").Substring(0, 12);
            Tree(AccountHelper.GetTeamDbConnectString(seller)).CreateRootCatalog("root-team-" + seller);
            Tree(AccountHelper.GetDbConnectString(seller)).CreateRootCatalog("root-own-" + seller);
            return seller;
        }

        private static TreeDbAccessor Tree(string dbAccount) => new TreeDbAccessor(typeof(ShortcutCatalogEntity), typeof(ShortcutEntity), dbAccount);

        private static TreeDbAccessor TeamTree(string seller) => Tree(AccountHelper.GetTeamDbConnectString(seller));

        private static ShortcutCatalogEntity AddCatalog(TreeDbAccessor tda, string parentId, string name)
        {
            var c = EntityHelper.Create<ShortcutCatalogEntity>(tda.DbAccount);
            c.Name = name;
            tda.HandleNodeAppendAddRm(c, parentId);
            return c;
        }

        private static void AddPhrase(TreeDbAccessor tda, string parentId, string code, string title, string text)
        {
            var s = EntityHelper.Create<ShortcutEntity>(tda.DbAccount);
            s.Code = code;
            s.Title = title;
            s.Text = text;
            tda.HandleNodeAppendAddRm(s, parentId);
        }

        /// <summary>The tree as text: categories as "name{…}", phrases as "code:title:text".</summary>
        private static string Dump(TreeDbAccessor tda, string parentId = null)
        {
            return string.Join(",", tda.ReadAllDescendantNodeFromDb(parentId ?? tda.Root.EntityId).Select(n =>
                n is ShortcutCatalogEntity c ? c.Name + "{" + Dump(tda, c.EntityId) + "}" : ((ShortcutEntity)n).Code + ":" + ((ShortcutEntity)n).Title + ":" + ((ShortcutEntity)n).Text));
        }

        private static string WriteCsv(params string[] lines)
        {
            var fn = Path.Combine(Path.GetTempPath(), "sc-" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllLines(fn, lines);
            return fn;
        }

        /// <summary>Deletes what the backup copies left in the working folder (the backup names come from the string table).</summary>
        private static void DeleteBackupCopies()
        {
            foreach (var d in Directory.GetDirectories(".", "443002*")) Directory.Delete(d, true);
            foreach (var f in Directory.GetFiles(".", "443002*")) File.Delete(f);
        }

        /// <summary>
        /// The lock's round: the team set backed up, zipped up to the server as the locked pack,
        /// fetched back and imported over another shop's team set (ShortcutLockHelper's steps).
        /// </summary>
        [Fact]
        public void LockedTeamSetGoesUpAndComesBackOverAnotherShop()
        {
            Assert.NotNull(NetTests.Server);
            var from = NewShop("exp");
            var team = TeamTree(from);
            var afterSales = AddCatalog(team, team.Root.EntityId, "售后");
            var returns = AddCatalog(team, afterSales.EntityId, "退货");
            AddPhrase(team, returns.EntityId, "th", "退货", "七天无理由, \"包邮\"\n退回");
            AddPhrase(team, afterSales.EntityId, "sh", "", "售后电话");
            AddCatalog(team, afterSales.EntityId, "空");
            AddPhrase(team, team.Root.EntityId, "hi", "问候", "您好");
            var to = NewShop("imp");
            AddPhrase(TeamTree(to), TeamTree(to).Root.EntityId, "old", "", "旧的");

            try
            {
                ShortcutBackuper.BackupNewPubCopy(from, out int count, out string fn, out string dir);
                Assert.Equal(3, count);
                var partFn = PartFnHelper.CreatePartFn(from, DateTime.Now, count, "md5ofteam");
                Assert.Null(FileUploader.ZipAndUploadShortcutFile(from, fn, partFn, true, from));
                Assert.Equal(partFn, DownCommandApi.GetServerLockState(from).PartFn);
                Importer.ImportShortcut_Replace(FileDownloader.DownloadAndUnzipLockedShortcutFile(from, partFn), to);
            }
            finally
            {
                DeleteBackupCopies();
            }

            Assert.Equal("售后{退货{th:退货:七天无理由, \"包邮\"\n退回},sh::售后电话,空{}},hi:问候:您好", Dump(TeamTree(to)));
        }

        [Fact]
        public void ImportSheetAddsItsCategoriesAfterWhatTheTreeHolds()
        {
            var seller = NewShop("v3");
            var team = TeamTree(seller);
            AddPhrase(team, team.Root.EntityId, "old", "", "旧的");
            var fn = WriteCsv(
                "EaseTalk快捷短语导入",
                "acc",
                "专有标题,专有代码,专有问题,专有答案,图片名,唯一标识",
                @"售后\退货,TH,退货?,七天无理由,,",
                @"售后\退货,TH,退货?,七天无理由,,",
                "售后,sh,,售后电话,,",
                ",hi,,您好,,",
                ",x,,,,");

            var count = new EaseTalkShortcutImporterV3(fn, true, null, false, true).Import(team);

            // The repeated row and the row without an answer are left out; codes take their uniform form.
            Assert.Equal(3, count);
            Assert.Equal("old::旧的,售后{退货{th:退货?:七天无理由},sh::售后电话},hi::您好", Dump(TeamTree(seller)));
        }

        [Fact]
        public void FileOfAnotherLayoutIsRefusedAndTheTreeKept()
        {
            var seller = NewShop("bad");
            var team = TeamTree(seller);
            AddPhrase(team, team.Root.EntityId, "old", "", "旧的");
            var fn = WriteCsv("缩进级数,类别或短语,快捷编码,内容", "1,,hi,您好");

            Assert.ThrowsAny<Exception>(() => new ZskfShortcutImporter(fn, false, null).Import(team));
            Assert.ThrowsAny<Exception>(() => new EaseTalkShortcutImporterV3(fn, false, null, false, true).Import(team));
            Assert.Equal("old::旧的", Dump(TeamTree(seller)));
        }

        [Fact]
        public void BackupThinsADayOfOldCopiesToItsFirstMiddleAndLast()
        {
            var seller = NewShop("bk");
            var team = TeamTree(seller);
            AddPhrase(team, team.Root.EntityId, "hi", "", "您好");
            var bkDir = ("443109" + seller.xToFilename()).GetSubDirOfData();
            var yesterday = DateTime.Now.Date.AddDays(-1);
            var names = Enumerable.Range(1, 5).Select(h => DateTimeEx.xToString2(yesterday.AddHours(-h)) + "(1-1)").ToList();
            names.ForEach(n => Directory.CreateDirectory(Path.Combine(bkDir, n)));
            Directory.CreateDirectory(Path.Combine(bkDir, "no time"));

            try
            {
                ShortcutBackuper.Test(seller);
            }
            finally
            {
                DeleteBackupCopies();
            }

            Assert.Equal(new[] { names[0], names[2], names[4], "no time" }.OrderBy(x => x),
                Directory.GetDirectories(bkDir).Select(d => Path.GetFileName(d)).OrderBy(x => x));
            Assert.True(Params.Shortcut.GetBackupTick(seller) > 0);
        }
    }
}
