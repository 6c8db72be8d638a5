
namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// 该实体类用于对软件的选项进行设置
    /// 一部分为服务器端和客户端共有的配置，如账户信息，客户端信息，文件存储位置等等。
    /// 这种情况说明write和read都放在服务器端，在读取的时候，客户端只能进行read，与write无关。
    /// 
    /// 另一部分为服务器端专属于某一个客户端的服务信息配置，write放在客户端，而read放在服务器端。
    ///                        
    /// 客户端可以进行write && read的情况，此时，服务器端必须确认这一个配置项是为服务器端的专属配置。
    /// 
    /// 客户端如果仅仅只能进行read，服务器端仅仅能进行write，那么这种情况属于数据库优化，在客户端不需要实现。
    /// 
    /// 那么这个值就可以在write时，只是write到内存中，当服务器退出时，在存储至数据库文件中
    /// </summary>
    public class OptionEntity:EaseTalkEntityBase
    {
        /// <summary>
        /// 配置的项目名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 配置项目的具体值
        /// </summary>
        public string Value { get; set; }
    }
}
