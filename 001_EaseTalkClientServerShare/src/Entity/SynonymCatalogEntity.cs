/*
 * Catalog tree node type for synonyms, with an empty constructor and no members of its own.
 */
using EaseTalkClientServerShare.Entity.Core;

namespace EaseTalkClientServerShare.Entity
{
    public  class SynonymCatalogEntity:EaseTalkTreeCatalog
    {
        public SynonymCatalogEntity()
        {
        }
       
    }
}
