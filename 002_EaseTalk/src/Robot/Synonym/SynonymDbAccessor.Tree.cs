using EaseTalk.Common.TreeviewHelper;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Synonym
{
    /// <summary>
    /// The synonym tree of an account: catalogs of synonyms under one root.
    /// </summary>
    partial class SynonymDbAccessor
    {
        public SynonymDbAccessor(string dbAccount) : base(typeof(SynonymCatalogEntity), typeof(SynonymEntity), dbAccount)
        {
            // The tree of an account holds the built-in synonyms from its first use on (the
            // constructor's work that CreateInBackground runs).
            SystemSynonymCreater.CreateIfNeed(dbAccount, this);
        }

        /// <summary>Adds the new synonym as the last child of the parent and saves it.</summary>
        public void HDKCHJALBBNPGPGPFGFBCABHPACNGCLBEFPJ(SynonymEntity synonym, string parentId) => HandleNodeAppendAddRm(synonym, parentId);

        /// <summary>Saves the edited synonym.</summary>
        public void HDDINJLLDPMCHHMLBODEJOIONDKHGOHNBFFG(SynonymEntity synonym) => SaveEntitiesToSql(synonym);
    }
}
