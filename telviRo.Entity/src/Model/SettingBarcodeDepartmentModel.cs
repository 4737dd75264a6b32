/*
 * Serializable holder pairing a department id with a tax id and optional title.
 */
using System;

namespace telviRo.Entity.Model
{
    [Serializable]
    public class SettingBarcodeDepartmentModel
    {
        public string DeptId { get; set; }
        public string TaxId { get; set; }
        public string? TaxTitle { get; set; }
    }
}
