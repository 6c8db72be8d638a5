/*
 * Each subscription code is the product's article code with a suffix appended; for example,
 * OneAccountCode is the article code followed by "-1".
 */
namespace EaseTalkClientServerShare.Entity.Api.License {
    public class ZskfSubscribeCodes {
        public const string ArticleCode = "FW_GOODS-1840702";
        public const string OneAccountCode = ArticleCode + "-1"; //一个编码，为了消减*号
        public const string WholeShopCode = ArticleCode + "-5"; //全店编码，为了消减*号
        public const string FourAccountCode = ArticleCode + "-3"; //3账号编码，为了消减*号
        public const string NineAccountCode = ArticleCode + "-4"; //9账号编码，为了消减*号
        public const string ZeroMoneyAccountCode = ArticleCode + "-2"; //零元编码，为了消减*号
    }

    /// <summary>
    /// Codes for a second product; its whole-shop code ends in "-v2" rather than in a number.
    /// </summary>
    public class EChatSubscribeCodes {
        public const string ArticleCode = "FW_GOODS-1862027";
        public const string FourAccountCode = ArticleCode + "-1"; //4账号编码，为了消减*号
        public const string WholeShopCode = ArticleCode + "-v2"; //全店编码，为了消减*号
    }
}
