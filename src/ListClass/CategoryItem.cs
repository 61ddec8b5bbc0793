using Newtonsoft.Json.Linq;

namespace DorviDor.ListClass
{
    /// <summary>
    /// 分类对象
    /// </summary>
    public class CategoryItem : BaseItem
    {
        /// <summary>
        /// id
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 中文名
        /// </summary>
        public string CnName { get; set; }
        /// <summary>
        /// 英文名
        /// </summary>
        public string EngName { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int Position { get; set; }
        /// <summary>
        /// 上级分类id
        /// </summary>
        public int SupID { get; set; }
        /// <summary>
        /// 是否有子分类
        /// </summary>
        public bool ContainChild { get; set; }
        /// <summary>
        /// 子分类
        /// </summary>
        public JArray Child { get; set; }
    }
}
