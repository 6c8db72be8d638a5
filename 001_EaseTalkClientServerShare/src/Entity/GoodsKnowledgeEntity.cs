namespace EaseTalkClientServerShare.Entity
{
    /// <summary>
    /// 子商品知识库实体类
    /// </summary>
    public class GoodsKnowledgeEntity : EaseTalkEntityBase
    {
        /// <summary>
        /// 该商品知识属于哪一个商品
        /// </summary>
        public long NumIid { get; set; }

        /// <summary>
        /// 商品知识的标题，如颜色尺码
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 知识内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 一个图片文件名
        /// </summary>
        public string ImgFileName { get; set; }
    }
}
