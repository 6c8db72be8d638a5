/*
 * Robot rule catalog node type in the Rule namespace; it adds nothing to EaseTalkTreeCatalog.
 */
using EaseTalkClientServerShare.Entity.Core;

namespace EaseTalkClientServerShare.Entity.Rule
{
    public  class RobotRuleCatalogEntityV2:EaseTalkTreeCatalog
    {

    }
}
