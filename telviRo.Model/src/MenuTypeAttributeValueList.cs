using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    /// <summary>
    /// 栏位值
    /// </summary>
    [System.Serializable]
    public class MenuTypeAttributeValueList
    {
        /// <summary>
        /// 栏位值id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 栏位值名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 所属栏位id
        /// </summary>
        public uint AttributeId { get; set; }

        /// <summary>
        /// 栏位值排序
        /// </summary>
        public int? Sort { get; set; }

        /// <summary>
        /// 栏位值对应语言
        /// </summary>
        public List<MenuLanguage> Languages { get; set; }
    }
}
