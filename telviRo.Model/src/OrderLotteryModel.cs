namespace telviRo.Model
{
    /// <summary>
    /// Nothing here keeps Total equal to Price × Quantity, e.g. 2.00 × 3 = 6.00. Whoever fills it
    /// must compute it.
    /// </summary>
    [System.Serializable]
    public class OrderLotteryModel
    {
        /// <summary>
        /// 供应商Id
        /// </summary>
        public string VendorId { get; set; }

        /// <summary>
        /// 供应商名
        /// </summary>
        public string VendorName { get; set; }

        /// <summary>
        /// 唯一Id
        /// </summary>
        public string RedisKey { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        public sbyte TransactionType { get; set; }

        /// <summary>
        /// LotteryId
        /// </summary>
        public string Id { get; set; }

        public decimal Price { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int Quantity { get; set; }

        public string ShiftId { get; set; }

        /// <summary>
        /// 彩票总计
        /// </summary>
        public decimal Total { get; set; }

        public decimal ItemCdp { get; set; }
    }
}
