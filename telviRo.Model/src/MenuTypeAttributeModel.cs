using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    /// <summary>
    /// 商品栏位模型
    /// </summary>
    [System.Serializable]
    public class MenuTypeAttributeModel
    {
        /// <summary>
        /// 栏位id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 栏位名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 栏位类型id
        /// </summary>
        public string TypeId { get; set; }

        /// <summary>
        /// 栏位排序
        /// </summary>
        public int Sort { get; set; }

        /// <summary>
        /// 栏位对应语言信息
        /// </summary>
        public List<MenuLanguage> Languages { get; set; }

        /// <summary>
        /// 商品属性值集
        /// </summary>
        public List<MenuTypeAttributeValueList> MenuAttributeValues { get; set; }
    }
}
