/*
 * Serializable batch-close payload that carries the batch entity, display names for terminal,
 * operator and station, and the batch's transactions.
 */
using System.Collections.Generic;
using telviRo.Entity;

namespace telviRo.Model
{
    [System.Serializable]
    public class OrderCloseBatchModel
    {
        public OrderBatches OrderBatches { get; set; }
        public string TerminalName { get; set; }
        public string OperatorName { get; set; }
        public string StationName { get; set; }
        /// <summary>
        /// StationId is a string alongside the StationName display text.
        /// </summary>
        public string StationId { get; set; }
        public List<Transactions> Transactions { get; set; }
    }
}
