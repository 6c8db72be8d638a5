/*
 * Loads synonym definitions from an XML asset into a tree of Catalog and Item objects. The two
 * public loaders differ only in the asset path they pass, Config_catalog1 or Config_catalog2. The
 * private LoadSynonyms parses the XML and hands the Synonym_Catalog root to ReadList. ReadList and
 * ReadCatalog call each other to walk nested catalogs. Each Item works out its Type from its
 * meaning string when it is built.
 */
using EaseTalk.Asset;
using ErenLib.Extensions;
using ErenLib;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Synonym
{
    partial class SystemSynonymReader
    {
        public static List<object> LoadSynonyms()
        {
            return LoadSynonyms(Config_catalog1);
        }
        public static List<object> LoadUserSynonyms()
        {
            return LoadSynonyms(Config_catalog2);
        }
        public static void Test()
        {
            LoadUserSynonyms();
        }
        private static List<object> LoadSynonyms(string relativepath_catalog1)
        {
            var list = new List<object>();
            var xml = AssetXmlHelper.GetXmlContent(relativepath_catalog1);
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            // The root element must be named Synonym_Catalog; otherwise xmlNode is null and
            // ReadList fails when it reads ChildNodes.
            var xmlNode = doc.SelectSingleNode("Synonym_Catalog") as XmlNode;
            return ReadList(xmlNode);
        }
        private static List<object> ReadList(XmlNode node)
        {
            var result = new List<object>();
            // Children keep their document order in the result, so a catalog's entries stay in
            // file order.
            foreach (var item in node.ChildNodes)
            {
                XmlNode sub = item as XmlNode;
                if (sub.Name == "Catalog")
                {
                    Catalog one = ReadCatalog(sub);
                    result.Add(one);
                }
                else if (sub.Name == "Item")
                {
                    Item one = ReadItem(sub);
                    result.Add(one);
                }
                else if (sub.Name != "XINcludeFile")
                {
                    ErenLib.Util.Assert(false);
                }
            }
            return result;
        }

        private static Item ReadItem(XmlNode node)
        {
            var element = node as XmlElement;
            // A missing attribute comes back from GetAttribute as an empty string rather than
            // null.
            var key = element.GetAttribute("key").xToBanJiaoAndRemoveCharThatAsciiValueLessThan33AndToLower();
            var value = element.GetAttribute("value").xToBanJiaoAndRemoveCharThatAsciiValueLessThan33AndToLower();
            return new Item(key, value);
        }

        private static Catalog ReadCatalog(XmlNode node)
        {
            var element = node as XmlElement;
            var key = element.GetAttribute("key").xToBanJiaoAndRemoveCharThatAsciiValueLessThan33AndToLower();
            // Reads this element's own children with ReadList, so catalogs can nest to any depth.
            return new Catalog(key, ReadList(node));
        }

        public class Catalog
        {
            public string Name { get; private set; }
            public List<object> Children { get; private set; }
            public Catalog(string name, List<object> children)
            {
                Name = name;
                Children = children;
            }
        }
        public class Item
        {
            public string Meaning { get; private set; }
            public string Content { get; private set; }

            public SynonymEntity.SynonymTypeEnum Type { get; private set; }

            public Item(string meaning, string content)
            {
                Meaning = meaning;
                Content = content;
                // Runs after Meaning is assigned, because Type is derived from it.
                Mock_TypeFromMeaning(Meaning);
            }

            /// <summary>
            /// The checks are tested in order and the first match wins, so "[^x" becomes
            /// ExcludedWord and not Regex_Separator. For example, "^abc" gives Regex_Separator,
            /// "(regex)a.b" gives Regex, and "abc" gives NormalMapping.
            /// </summary>
            private void Mock_TypeFromMeaning(string meaning)
            {
                if (meaning == "-" || meaning.StartsWith("["))
                {
                    Type = SynonymEntity.SynonymTypeEnum.ExcludedWord;
                }
                else if (meaning == "发音" || meaning == "读音")
                {
                    Type = SynonymEntity.SynonymTypeEnum.Pronunciation;
                }
                else if (meaning.StartsWith("^"))
                {
                    Type = SynonymEntity.SynonymTypeEnum.Regex_Separator;
                }
                else if (meaning.StartsWith("(regex)"))
                {
                    Type = SynonymEntity.SynonymTypeEnum.Regex;
                }
                else
                {
                    Type = SynonymEntity.SynonymTypeEnum.NormalMapping;
                }
            }
        }
    }
}
