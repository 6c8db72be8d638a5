/*
 * Client license kinds; Unknown is the default, value zero.
 */
namespace EaseTalkClientServerShare.Entity.Api.License {
    public enum ClientLicenseTypeEnum {
        Unknown,
        ZskfShop,
        ZskfPersonal,
        Online,
        WaiBao, //外包版，用户不能调整工作模式，装完直接工作。
    }
}
