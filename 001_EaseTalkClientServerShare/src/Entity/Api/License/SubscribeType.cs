/*
 * Subscription kinds kept in OnlineSubscribeEntity.SType and turned into text by its
 * GetLicenseDesc.
 */
namespace EaseTalkClientServerShare.Entity.Api.License {
    public enum SubscribeType {
        Unknown,
        NAccount, //限制子账号任意个
        WholeShop, //无限子账号
        QianYI //300元迁移到年中
    }
}
