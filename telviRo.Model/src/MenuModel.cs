/*
 * Serializable pairing of an order entity and one of its item entities with a station.
 */
using System;
using telviRo.Entity;

namespace telviRo.Model
{
    [Serializable]
    public class MenuModel
    {
        public string Id { get; set; }
        public int StationId { get; set; }
        public OrderLists Order { get; set; }
        public OrderItems Item { get; set; }
    }
}
