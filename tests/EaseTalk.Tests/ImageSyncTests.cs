using System;
using System.IO;
using System.Reflection;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.Common;
using EaseTalk.Net.Api;
using EaseTalkClientServerShare.Entity;
using ErenLib.Extensions;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// Images kept here and on the product server (stubs/Servers on loopback, the one NetTests
    /// starts): the start's upload pass and the fetching of images missing here. In NetTests'
    /// collection, so its call-count test sees no calls of these.
    /// </summary>
    [Collection("ProductServer")]
    public class ImageSyncTests
    {
        private static string ServerFile(TransferFileTypeEnum type, string name) =>
            Path.Combine(NetTests.Server.DataDir, "files", type.ToString(), name);

        private static void RunStartUploadStep() =>
            typeof(AppStartInitiator).GetMethod("UploadImages", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

        private static string NewImage(TransferFileTypeEnum type, byte[] content)
        {
            var name = Guid.NewGuid().ToString("N") + ".png";
            File.WriteAllBytes(Path.Combine(PathEx.GetSubDirOfData(type.ToString()), name), content);
            return name;
        }

        [Fact]
        public void StartUploadsTheKnowledgeAndShortcutImagesTheServerLacksAndASecondPassNothing()
        {
            Assert.NotNull(NetTests.Server);
            var acc = "img-" + Guid.NewGuid().ToString("N");
            var knowledge = EntityHelper.Create<GoodsKnowledgeEntity>(acc);
            knowledge.NumIid = 1001;
            knowledge.Title = "size";
            knowledge.Content = "see the chart";
            knowledge.ImgFileName = NewImage(TransferFileTypeEnum.GoodsKnowledgeImage, new byte[] { 1, 2, 3 });
            var shortcut = EntityHelper.Create<ShortcutEntity>(acc);
            shortcut.Text = "hello";
            shortcut.ImageName = NewImage(TransferFileTypeEnum.ShortcutImage, new byte[] { 4, 5 });
            DbHelper.SaveRecords(knowledge, shortcut);
            Assert.False(DownCommandApi.IsImageExistOnServer(knowledge.ImgFileName, TransferFileTypeEnum.GoodsKnowledgeImage.ToString()));

            RunStartUploadStep();
            var onServer = ServerFile(TransferFileTypeEnum.GoodsKnowledgeImage, knowledge.ImgFileName);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(onServer));
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(ServerFile(TransferFileTypeEnum.ShortcutImage, shortcut.ImageName)));

            // The server has it now: a second pass sends nothing, so the server's copy stays as it is.
            File.WriteAllBytes(onServer, new byte[] { 9 });
            RunStartUploadStep();
            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(onServer));
        }

        [Fact]
        public void AnImageMissingHereIsFetchedFromTheServerAndOneTheServerLacksGivesNull()
        {
            Assert.NotNull(NetTests.Server);
            var name = NewImage(TransferFileTypeEnum.GoodsKnowledgeImage, new byte[] { 7, 8 });
            GoodsKnowledgeImageHelper.UploadImage(name);
            var local = GoodsKnowledgeImageHelper.GetFullPath(name);
            File.Delete(local);

            Assert.Equal(local, GoodsKnowledgeImageHelper.DownloadToCache(name));
            Assert.Equal(new byte[] { 7, 8 }, File.ReadAllBytes(local));
            Assert.Null(GoodsKnowledgeImageHelper.DownloadToCache("none-" + name));
        }
    }
}
