/*
 * Catalog tree node type for shortcuts, with an empty constructor and no members of its own.
 */
using EaseTalkClientServerShare.Entity.Core;

namespace EaseTalkClientServerShare.Entity
{
    public  class ShortcutCatalogEntity:EaseTalkTreeCatalog
    {
        public ShortcutCatalogEntity()
        {
        }
       
    }
}
