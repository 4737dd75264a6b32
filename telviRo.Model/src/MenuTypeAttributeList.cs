using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    /// <summary>
    /// 栏位以及栏位值
    /// </summary>
    [System.Serializable]
    public class MenuTypeAttributeList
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
        /// 栏位排序
        /// </summary>
        public int? Sort { get; set; }

        /// <summary>
        /// 栏位对应语言
        /// </summary>
        public List<MenuLanguage> Languages { get; set; }

        /// <summary>
        /// 当前栏位下对应栏位值集合
        /// </summary>
        public List<MenuTypeAttributeValueList> MenuTypeAttributeValueList { get; set; }
    }
}
