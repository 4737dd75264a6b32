using System;

namespace telviRo.Model
{
    /// <summary>
    /// RawOrder and RefundOrder are both OrderModel. RefundAmount is stored separately and is not
    /// derived from either order here.
    /// </summary>
    [System.Serializable]
    /// <summary>
    ///us退款 SDLUS-381
    /// </summary>
    public class RefundCalculatorModel
    {
        /// <summary>
        /// 退款金额
        /// </summary>
        public decimal RefundAmount { get; set; }

        /// <summary>
        /// 原始订单
        /// </summary>
        public OrderModel RawOrder { get; set; }
        /// <summary>
        /// 退款订单
        /// </summary>
        public OrderModel RefundOrder { get; set; }
        /// <summary>
        /// 退款类型 （1部分退款和0全部退款）
        /// </summary>
        public sbyte RefundType { get; set; }
    }
}
