using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorviDor.ListClass
{
    /// <summary>
    /// 药品对象
    /// </summary>
    public class DrugItem : BaseItem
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
        /// 常用名
        /// </summary>
        public string CommonName { get; set; }
    }
}
