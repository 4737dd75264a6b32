using System;
using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    /// <summary>
    /// 商品栏位类型实体模型
    /// </summary>
    [System.Serializable]
    public class MenuTypeModel
    {
        /// <summary>
        /// 栏位类型
        /// </summary>
        public MenuAttributeTypes MenuType { get; set; }

        /// <summary>
        /// 当前栏位类型下相关栏位
        /// </summary>
        public List<MenuAttributes> MenuTypeAttributeList { get; set; }
    }
}
