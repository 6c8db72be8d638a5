/*
 * License kinds; None is zero, and the four Reduce members form the reduced edition that
 * ZskfLicenseEntity.IsReduce recognises.
 */
namespace EaseTalkClientServerShare.Entity.Api.License {
    public enum ZskfLicenseTypeEnum {
        None,
        Crown3 ,
        Diamond3 ,
        Infinite,
        Days4One ,
        Days4Shop ,
        Evaluate,
        NAccount,
#region 精简版
        ReduceCrown3 ,
        ReduceDays4One ,
        ReduceDiamond3 ,
        ReduceInfinite
#endregion
    }
}
