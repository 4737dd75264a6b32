/*
 * Plain serializable record of the fields a payment terminal returns for one transaction. It has
 * no ORM or JSON attributes, so default JSON serialization writes every public property.
 */
using System;

namespace telviRo.Entity.Model
{
    /// <summary>
    /// transactions.transaction_response 中保存的终端应答
    /// </summary>
    [Serializable]
    public class TerminalTransactionResponse
    {
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        /// <summary>
        /// Amounts are decimal, so currency values keep exact decimal digits instead of binary
        /// floating-point rounding.
        /// </summary>
        public decimal ApproveAmount { get; set; }
        public decimal TipAmount { get; set; }
        public decimal Balance { get; set; }
        public decimal Balance2 { get; set; }
        public string AuthCode { get; set; }
        public string Account { get; set; }
        public string CardHolder { get; set; }
        public string EdcType { get; set; }
        public string EbtType { get; set; }
        public string EcrRefNum { get; set; }
        public string OrigRefNum { get; set; }
        public string EntryMode { get; set; }
    }
}
