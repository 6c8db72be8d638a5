/*
 * Reasons a license stops working: expiry, login excess, or no-use mode.
 */
namespace EaseTalkClientServerShare.Entity.Api.License {
    public enum LicenseDisableEnum {
        Unknown,
        Expire,
        LoginExceed,
        NoUseMode
    }
}
