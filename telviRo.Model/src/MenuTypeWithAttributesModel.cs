using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    /// <summary>
    /// 商品栏位类型以及栏位
    /// </summary>
    [System.Serializable]
    public class MenuTypeWithAttributesModel
    {
        /// <summary>
        /// 栏位类型id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 栏位类型名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 栏位类型排序
        /// </summary>
        public int? Sort { get; set; }

        /// <summary>
        /// 栏位类型对应语言
        /// </summary>
        public List<MenuLanguage> Languages { get; set; }

        /// <summary>
        /// 当前栏位类型下对应栏位集合
        /// </summary>
        public List<MenuTypeAttributeList> MenuTypeAttributeList { get; set; }
    }
}
