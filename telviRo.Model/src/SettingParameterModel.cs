/*
 * Two sbyte flags, tax-free and EBT, read from the stored setting value.
 */
namespace telviRo.Model
{
    /// <summary>
    /// setting_parameters.value 中保存的商品默认设置(ManualEntryItemOptional)
    /// </summary>
    public class SettingParameterModel
    {
        public sbyte IsTaxFree { get; set; }
        public sbyte IsEbt { get; set; }
    }
}
