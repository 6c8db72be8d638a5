using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml;
using EaseTalk.Common;
using EaseTalk.Common.TreeviewHelper;
using EaseTalk.Robot.Synonym;
using EaseTalkClientServerShare.Entity;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// Seeding the built-in synonyms into an account's synonym tree (SystemSynonymCreater, called
    /// by the SynonymDbAccessor constructor). Mono has no WPF, so AssetXmlHelper's pack URI read
    /// cannot run here: the assets are read from EaseTalk.UI's component resources, which is
    /// where that URI points.
    /// </summary>
    public class SynonymSeedTests
    {
        private static List<object> ReadAsset(string name)
        {
            var ui = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(typeof(SynonymSeedTests).Assembly.Location), "EaseTalk.UI.dll"));
            var doc = new XmlDocument();
            doc.LoadXml(new StreamReader(new ResourceManager("EaseTalk.UI.g", ui).GetStream(name.ToLowerInvariant())).ReadToEnd());
            var readList = typeof(SystemSynonymReader).GetMethod("ReadList", BindingFlags.NonPublic | BindingFlags.Static);
            return (List<object>)readList.Invoke(null, new object[] { doc.SelectSingleNode("Synonym_Catalog") });
        }

        [Fact]
        public void ShippedAssetsReadIntoCatalogsOfSynonymGroups()
        {
            foreach (var asset in new[] { SystemSynonymReader.Config_catalog1, SystemSynonymReader.Config_catalog2 })
            {
                var catalog = Assert.IsType<SystemSynonymReader.Catalog>(Assert.Single(ReadAsset(asset)));
                Assert.NotEmpty(catalog.Name);
                Assert.All(catalog.Children, c =>
                {
                    var item = Assert.IsType<SystemSynonymReader.Item>(c);
                    Assert.Contains(item.Meaning, item.Content.Split(','));
                    Assert.Equal(SynonymEntity.SynonymTypeEnum.NormalMapping, item.Type);
                });
            }
        }

        [Fact]
        public void KeyFormGivesTheSynonymTypeFirstTestWinning()
        {
            Func<string, SynonymEntity.SynonymTypeEnum> type = key => new SystemSynonymReader.Item(key, "x").Type;
            Assert.Equal(SynonymEntity.SynonymTypeEnum.ExcludedWord, type("-"));
            Assert.Equal(SynonymEntity.SynonymTypeEnum.ExcludedWord, type("[^x"));
            Assert.Equal(SynonymEntity.SynonymTypeEnum.Pronunciation, type("读音"));
            Assert.Equal(SynonymEntity.SynonymTypeEnum.Regex_Separator, type("^，"));
            Assert.Equal(SynonymEntity.SynonymTypeEnum.Regex, type("(regex)\\d+"));
            Assert.Equal(SynonymEntity.SynonymTypeEnum.NormalMapping, type("快递"));
        }

        [Fact]
        public void AccountHoldingSeededSynonymsIsNotSeededAgainEvenWhenTheyWereDeleted()
        {
            var acc = "seed-" + Guid.NewGuid().ToString("N");
            var root = new TreeDbAccessor(typeof(SynonymCatalogEntity), typeof(SynonymEntity), acc).CreateRootCatalog("root-" + acc);
            var seeded = EntityHelper.Create<SynonymEntity>(acc);
            seeded.ParentId = root.EntityId;
            seeded.Meaning = "快递";
            seeded.Content = "快递,物流";
            seeded.SynonymType = new SystemSynonymReader.Item(seeded.Meaning, seeded.Content).Type;
            DbHelper.SaveRecords(seeded);
            Func<int> nodes = () => DbHelper.GetAllRecord<SynonymEntity>(acc, null, false).Count + DbHelper.GetAllRecord<SynonymCatalogEntity>(acc, null, false).Count;

            // The asset is not read again (under Mono that read would throw).
            new SynonymDbAccessor(acc);
            Assert.Equal(2, nodes());

            DbHelper.DeleteRecords(new[] { seeded });
            new SynonymDbAccessor(acc);
            Assert.Equal(2, nodes());
        }
    }
}
