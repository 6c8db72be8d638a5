namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// 解决底层不支持实体类与数据库类型变化而产生的数据库升级问题
    /// 在每次使用新的实体类时均创建一张新表，从逻辑上实现数据库版本升级
    /// 具体的实体类在使用时，根据命名来区分是那一张表，
    /// 但是一般在服务器端的getAll接口中仅仅使用最新的那一张表.
    /// </summary>
    public class GoodsWeightEntity2: GoodsWeightEntity
    {
        /// <summary>Extra item data (download and change times, SKU outer ids, sold count) as JSON.</summary>
        public string Tag { get; set; }

    }
}
