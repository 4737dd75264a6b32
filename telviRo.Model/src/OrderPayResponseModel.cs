/*
 * Serializable payment reply holding the selected item key, an optional tax adjustment and the
 * order entity.
 */
using System;
using telviRo.Entity;

namespace telviRo.Model
{
    [System.Serializable]
    public class OrderPayResponseModel
    {
        public string SelectedKey { get; set; }
        public decimal? TaxAdjust { get; set; }
        public OrderLists Order { get; set; }
    }
}
