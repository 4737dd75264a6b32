using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    /// <summary>
    /// 商品栏位实体集
    /// </summary>
    [System.Serializable]
    public class MenuAttributeEntityModel
    {
        /// <summary>
        /// 栏位
        /// </summary>
        public MenuAttributes MenuTypeAttribute { get; set; }

        /// <summary>
        /// 栏位下栏位值集
        /// </summary>
        public List<MenuAttributeValues> MenuAttributeValues { get; set; }
    }
}
