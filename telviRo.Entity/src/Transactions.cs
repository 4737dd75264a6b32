/*
 * Maps one payment or refund on an order in the transactions table: the tender used, the amounts,
 * card and terminal response details, and links to related rows. Id is a snowflake key kept as
 * varchar(45), and the foreign ids are plain strings of the same width. Navigations load tips, the
 * terminal, the operator and the stored signature, while the IsIgnore properties exist only in
 * memory and in JSON. Every shown property has [JsonProperty], so all of them serialize under the
 * opt-in rule.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace telviRo.Entity
{
    /// <summary>
    /// Order payment transactions(transactions)
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "transactions")]
    public class Transactions
    {
        /// <summary>
        /// PK ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// Order id
        /// </summary>
        [JsonProperty]
        [Column(Name = "order_id", DbType = "varchar(45)")]
        public string OrderId { get; set; }

        [JsonProperty]
        [Column(Name = "ref_id", DbType = "varchar(45)")]
        public string RefId { get; set; }

        /// <summary>
        /// Referenced transaction id
        /// </summary>
        [JsonProperty]
        [Column(Name = "trans_ref_id", DbType = "varchar(45)")]
        public string TransRefId { get; set; }

        /// <summary>
        /// Gift card / loyalty / house account id of the tender
        /// </summary>
        [JsonProperty]
        [Column(Name = "definition_id", DbType = "varchar(45)")]
        public string DefinitionId { get; set; }

        [JsonProperty]
        [Column(Name = "order_credit_ref_id", DbType = "varchar(45)")]
        public string OrderCreditRefId { get; set; }

        /// <summary>
        /// Shift, station, operator, terminal and batch ids are varchar(45) strings; only
        /// TerminalId and OperatorId are used by the navigations below.
        /// </summary>
        [JsonProperty]
        [Column(Name = "shift_id", DbType = "varchar(45)")]
        public string ShiftId { get; set; }

        [JsonProperty]
        [Column(Name = "station_id", DbType = "varchar(45)")]
        public string StationId { get; set; }

        [JsonProperty]
        [Column(Name = "operator_id", DbType = "varchar(45)")]
        public string OperatorId { get; set; }

        [JsonProperty]
        [Column(Name = "terminal_id", DbType = "varchar(45)")]
        public string TerminalId { get; set; }

        [JsonProperty]
        [Column(Name = "batch_id", DbType = "varchar(45)")]
        public string BatchId { get; set; }

        /// <summary>
        /// 1:payment, 2:refund
        /// </summary>
        [JsonProperty]
        [Column(Name = "trans_type", DbType = "tinyint")]
        public sbyte? TransType { get; set; }

        [JsonProperty]
        [Column(Name = "transaction_type", DbType = "smallint")]
        public short? TransactionType { get; set; }

        /// <summary>
        /// Non-nullable, so a row always has a tender type, 0 if never set; TendeyType names 2
        /// Elect and 3 EBT.
        /// </summary>
        [JsonProperty]
        [Column(Name = "tender_type", DbType = "smallint")]
        public short TenderType { get; set; }

        [JsonProperty]
        [Column(Name = "tender_name", DbType = "varchar(45)")]
        public string TenderName { get; set; }

        [JsonProperty]
        [Column(Name = "tender_type_extend", DbType = "varchar(45)")]
        public string TenderTypeExtend { get; set; }

        /// <summary>
        /// Nullable smallint read with the card enums: 0 is credit (TerminalCardType.Visa) and 1 is
        /// debit (CardType.Debit).
        /// </summary>
        [JsonProperty]
        [Column(Name = "terminal_tender_type", DbType = "smallint")]
        public short? TerminalTenderType { get; set; }

        /// <summary>
        /// decimal(10,2) allows eight integer digits and two decimal places, so at most
        /// 99,999,999.99; the same limit holds for every decimal(10,2) amount in this class.
        /// </summary>
        [JsonProperty]
        [Column(Name = "amount", DbType = "decimal(10,2)")]
        public decimal Amount { get; set; }

        [JsonProperty]
        [Column(Name = "approve_amount", DbType = "decimal(10,2)")]
        public decimal ApproveAmount { get; set; }

        [JsonProperty]
        [Column(Name = "change", DbType = "decimal(10,2)")]
        public decimal Change { get; set; }

        /// <summary>
        /// CDP and SDP use decimal(10,5), which gives five decimal places and a maximum of
        /// 99,999.99999, finer than the money columns.
        /// </summary>
        [JsonProperty]
        [Column(Name = "cdp", DbType = "decimal(10,5)")]
        public decimal CDP { get; set; }

        [JsonProperty]
        [Column(Name = "sdp", DbType = "decimal(10,5)")]
        public decimal SDP { get; set; }

        [JsonProperty]
        [Column(Name = "redeem", DbType = "decimal(10,2)")]
        public decimal Redeem { get; set; }

        [JsonProperty]
        [Column(Name = "balance", DbType = "decimal(10,2)")]
        public decimal Balance { get; set; }

        [JsonProperty]
        [Column(Name = "balance2", DbType = "decimal(10,2)")]
        public decimal Balance2 { get; set; }

        [JsonProperty]
        [Column(Name = "drawer_amount", DbType = "decimal(10,2)")]
        public decimal DrawerAmount { get; set; }

        /// <summary>
        /// A new object starts at 1, which TransactionStatus reads as Completed (also named
        /// Confirmed); -1 marks a void.
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; } = 1;

        /// <summary>
        /// Non-nullable tinyint flags, so each is 0 when not set.
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_merge_pay", DbType = "tinyint")]
        public sbyte IsMergePay { get; set; }

        [JsonProperty]
        [Column(Name = "is_locked", DbType = "tinyint")]
        public sbyte IsLocked { get; set; }

        [JsonProperty]
        [Column(Name = "notes", DbType = "varchar(245)")]
        public string Notes { get; set; }

        /// <summary>
        /// Card details are plain strings capped by their column widths: 45 characters for Card and
        /// 100 for CardHolder.
        /// </summary>
        [JsonProperty]
        [Column(Name = "card", DbType = "varchar(45)")]
        public string Card { get; set; }

        [JsonProperty]
        [Column(Name = "card_holder", DbType = "varchar(100)")]
        public string CardHolder { get; set; }

        [JsonProperty]
        [Column(Name = "auth_code", DbType = "varchar(45)")]
        public string AuthCode { get; set; }

        [JsonProperty]
        [Column(Name = "entry_mode", DbType = "varchar(45)")]
        public string EntryMode { get; set; }

        [JsonProperty]
        [Column(Name = "ecr_ref_num", DbType = "varchar(45)")]
        public string EcrRefNum { get; set; }

        [JsonProperty]
        [Column(Name = "orig_ref_num", DbType = "varchar(45)")]
        public string OrigRefNum { get; set; }

        [JsonProperty]
        [Column(Name = "edc_type", DbType = "varchar(45)")]
        public string EdcType { get; set; }

        [JsonProperty]
        [Column(Name = "ebt_type", DbType = "varchar(45)")]
        public string EbtType { get; set; }

        [JsonProperty]
        [Column(Name = "signature_id", DbType = "varchar(45)")]
        public string SignatureId { get; set; }

        /// <summary>
        /// The raw terminal response is kept as text, free of the varchar limits the other fields
        /// have.
        /// </summary>
        [JsonProperty]
        [Column(Name = "transaction_response", DbType = "text")]
        public string TransactionResponse { get; set; }

        [JsonProperty]
        [Column(Name = "payment_processor", DbType = "varchar(45)")]
        public string PaymentProcessor { get; set; }

        [JsonProperty]
        [Column(Name = "cc_name", DbType = "varchar(100)")]
        public string CcName { get; set; }

        /// <summary>
        /// PaidAmount, DueAmount and ChangeAmount are separate stored columns; nothing in this
        /// class derives one from another.
        /// </summary>
        [JsonProperty]
        [Column(Name = "paid_amount", DbType = "decimal(10,2)")]
        public decimal PaidAmount { get; set; }

        [JsonProperty]
        [Column(Name = "due_amount", DbType = "decimal(10,2)")]
        public decimal DueAmount { get; set; }

        [JsonProperty]
        [Column(Name = "change_amount", DbType = "decimal(10,2)")]
        public decimal ChangeAmount { get; set; }

        [JsonProperty]
        [Column(Name = "integrated_payment", DbType = "tinyint")]
        public sbyte IntegratedPayment { get; set; }

        [JsonProperty]
        [Column(Name = "fs_result_code", DbType = "varchar(45)")]
        public string FsResultCode { get; set; }

        [JsonProperty]
        [Column(Name = "reference", DbType = "varchar(45)")]
        public string Reference { get; set; }

        [JsonProperty]
        [Column(Name = "sub_reference", DbType = "varchar(45)")]
        public string SubReference { get; set; }

        [JsonProperty]
        [Column(Name = "record_no", DbType = "varchar(45)")]
        public string RecordNo { get; set; }

        /// <summary>
        /// Unlike UpdatedAt and the timestamps of the other entities, CreatedAt is non-nullable, so
        /// the object always carries a value (DateTime.MinValue if unset). CanUpdate = false stops
        /// updates from writing it.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// One-to-many link to the TransactionTips rows whose TransactionId equals this Id.
        /// </summary>
        [JsonProperty]
        [Navigate("TransactionId")]
        public List<TransactionTips> Tips { get; set; }

        /// <summary>
        /// Many-to-one links: this row's TerminalId leads to the device terminal, and OperatorId
        /// leads to the operating user.
        /// </summary>
        [JsonProperty]
        [Navigate("TerminalId")]
        public DeviceTerminals Terminal { get; set; }

        [JsonProperty]
        [Navigate("OperatorId")]
        public Users Operator { get; set; }

        /// <summary>
        /// Not a column, yet still navigable: it is loaded through SignatureId from
        /// transaction_signatures, which keeps the signature text out of this table.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        [Navigate(nameof(SignatureId))]
        public TransactionSignatures SignatureData { get; set; }

        /// <summary>
        /// The remaining properties have no column, so they are never read from the table and stay
        /// unset unless code fills them before serialization.
        /// </summary>
        [JsonProperty]
        [Column(IsIgnore = true)]
        public Model.TerminalTransactionResponse TerminalTransactionDetail { get; set; }

        [JsonProperty]
        [Column(IsIgnore = true)]
        public LoyaltyPointsLogs LoyaltyPointsDetail { get; set; }

        [JsonProperty]
        [Column(IsIgnore = true)]
        public LoyaltyCreditsLogs LoyaltyCreditsDetail { get; set; }
    }
}
