/*
 * Serializable upload batch that pairs store identifiers with a list of order entities.
 */
using System;
using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    [System.Serializable]
    public class OrderSyncModel
    {
        public string StoreId { get; set; }
        public string StoreMid { get; set; }
        public List<OrderLists> OrderList { get; set; }
    }
}
