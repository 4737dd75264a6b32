/*
 * Maps order_credits, a credit record tied to an order, a card and a transaction. Credit and
 * Balance are unsigned decimal(10,2), so neither can be stored as a negative number. CreditIssued,
 * CreditRedeemed and CurCredit are signed. Two navigations hang off the row: the Transactions
 * whose OrderCreditRefId points back at this Id, and the Users row named by OperatorId. Both are
 * null unless the query loads them.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace telviRo.Entity
{
    /// <summary>
    /// 订单退返点
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "order_credits")]
    [System.Serializable]
    public class OrderCredits
    {
        /// <summary>
        /// String key in varchar(45), marked Snowflake. The Transactions navigation matches
        /// OrderCreditRefId against it.
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// Text of up to 145 characters, kept apart from Id.
        /// </summary>
        [JsonProperty]
        [Column(Name = "guid", DbType = "varchar(145)")]
        public string GUID { get; set; }

        /// <summary>
        /// Unsigned with two decimals, so the range is 0 to 99,999,999.99 and a negative credit
        /// cannot be saved.
        /// </summary>
        [JsonProperty]
        [Column(Name = "credit", DbType = "decimal(10,2) unsigned")]
        public decimal Credit { get; set; }

        /// <summary>
        /// 余额
        /// </summary>
        [JsonProperty]
        [Column(Name = "balance", DbType = "decimal(10,2) unsigned")]
        public decimal Balance { get; set; }

        /// <summary>
        /// Plain varchar(45). This class has no navigation to an order entity.
        /// </summary>
        [JsonProperty]
        [Column(Name = "order_id", DbType = "varchar(45)")]
        public string OrderId { get; set; }

        /// <summary>
        /// 交易记录
        /// </summary>
        [JsonProperty]
        [Column(Name = "trans_id", DbType = "varchar(45)")]
        public string TransId { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        [JsonProperty]
        [Column(Name = "operator_id", DbType = "varchar(45)")]
        public string OperatorId { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// Stored as text, so leading zeros in a card number are kept.
        /// </summary>
        [JsonProperty]
        [Column(Name = "card_num", DbType = "varchar(45)")]
        public string CardNum { get; set; }

        /// <summary>
        /// Signed decimal(10,2), so unlike Credit it can hold a negative value.
        /// </summary>
        [JsonProperty]
        [Column(Name = "credit_issued", DbType = "decimal(10,2)")]
        public decimal CreditIssued { get; set; }

        /// <summary>
        /// Signed with two decimals. The class keeps no rule that links it to CreditIssued or
        /// CurCredit.
        /// </summary>
        [JsonProperty]
        [Column(Name = "credit_redeemed", DbType = "decimal(10,2)")]
        public decimal CreditRedeemed { get; set; }

        /// <summary>
        /// Signed decimal(10,2), separate from the unsigned Balance column.
        /// </summary>
        [JsonProperty]
        [Column(Name = "cur_credit", DbType = "decimal(10,2)")]
        public decimal CurCredit { get; set; }

        /// <summary>
        /// Free text of up to 45 characters. No set of allowed values is enforced here.
        /// </summary>
        [JsonProperty]
        [Column(Name = "action", DbType = "varchar(45)")]
        public string Action { get; set; }

        /// <summary>
        /// A string, unlike the sbyte Type columns in the other entities.
        /// </summary>
        [JsonProperty]
        [Column(Name = "type", DbType = "varchar(45)")]
        public string Type { get; set; }

        /// <summary>
        /// Nullable datetime column rather than timestamp. It is not filled from server time.
        /// </summary>
        [JsonProperty]
        [Column(Name = "expiredate", DbType = "datetime")]
        public DateTime? Expiredate { get; set; }

        /// <summary>
        /// Filled from the server's local time on insert, and CanUpdate = false keeps updates from
        /// changing it.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Nullable and still updatable.
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }


        /// <summary>
        /// 交易记录
        /// </summary>
        [JsonProperty]
        [Navigate("OrderCreditRefId")]
        public List<Entity.Transactions> Transactions { get; set; }

        /// <summary>
        /// Many-to-one link from OperatorId to Users. It is null unless the query loads it.
        /// </summary>
        [JsonProperty]
        [Navigate("OperatorId")]
        public Users Operator { get; set; }
    }
}
