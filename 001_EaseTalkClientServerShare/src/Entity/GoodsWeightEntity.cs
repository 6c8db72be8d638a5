namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// 商品物流设置信息实体类
    /// </summary>
    public class GoodsWeightEntity : EaseTalkEntityBase
    {
        /// <summary>
        /// 商品Id，为主键
        /// </summary>
        public long NumIid { get; set; }

        /// <summary>
        /// 人工设置的该商品的重量
        /// </summary>
        public double ManualWeightKg { get; set; }

        /// <summary>
        /// 人工设置重量的时间
        /// </summary>
        public long ManualWeightSetTime { get; set; }

        /// <summary>
        /// 淘宝记载的重量
        /// </summary>
        public double TaobaoWeightKg { get; set; }
    }
}
