/*
 * Plain holder of a field and a direction; nothing here checks the direction text.
 */
namespace telviRo.Model.Common
{
    /// <summary>
    /// 排序条件: 字段名与方向(asc/desc)
    /// </summary>
    public class SortConditionModel
    {
        public string Field { get; set; }
        public string Direction { get; set; }
    }
}
