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
    }
}
