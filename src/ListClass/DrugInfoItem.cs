using System.Collections.Generic;

namespace DorviDor.ListClass
{
    /// <summary>
    /// 药品信息项
    /// </summary>
    public class DrugInfoItem : BaseItem
    {
        /// <summary>
        /// 中文名
        /// </summary>
        public string CnName { get; set; }
        /// <summary>
        /// 英文名
        /// </summary>
        public string EngName { get; set; }
        /// <summary>
        /// 文本内容
        /// </summary>
        public string ValueString { get; set; }
        /// <summary>
        /// 子项内容
        /// </summary>
        public List<DrugInfoItem> ValueList { get; set; }
        /// <summary>
        /// 评分（仅评分项有值）
        /// </summary>
        public float? Rate { get; set; }
        /// <summary>
        /// 是否评分项
        /// </summary>
        public bool IsRate { get; set; }
    }
}
