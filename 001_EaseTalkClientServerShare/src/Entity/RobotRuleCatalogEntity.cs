/*
 * Catalog tree node type for robot rules; it adds nothing to EaseTalkTreeCatalog.
 */
using EaseTalkClientServerShare.Entity.Core;

namespace EaseTalkClientServerShare.Entity
{
    public  class RobotRuleCatalogEntity:EaseTalkTreeCatalog
    {

    }
}
