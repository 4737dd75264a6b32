using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity;

/// <summary>
/// 兑换记录表(loyalty_redeem_logs)
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
[Table(Name = "loyalty_redeem_logs")]
public class LoyaltyRedeemLogs
{

    /// <summary>
    /// 主键
    /// </summary>
    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
    public string Id { get; set; } = default!;

    /// <summary>
    /// 会员id
    /// </summary>
    [JsonProperty, Column(Name = "customer_id", DbType = "varchar(45)")]
    public string CustomerId { get; set; } = default!;

    /// <summary>
    /// 备注
    /// </summary>
    [JsonProperty, Column(Name = "notes", DbType = "varchar(245)")]
    public string Notes { get; set; } = default!;

    /// <summary>
    /// 订单id
    /// </summary>
    [JsonProperty, Column(Name = "order_id", DbType = "varchar(45)")]
    public string OrderId { get; set; } = default!;

    /// <summary>
    /// 积分
    /// </summary>
    [JsonProperty, Column(Name = "point")]
    public decimal Point { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    [JsonProperty, Column(Name = "status", DbType = "tinyint")]
    public sbyte? Status { get; set; }

    /// <summary>
    /// 交易id
    /// </summary>
    [JsonProperty, Column(Name = "trans_id", DbType = "varchar(45)")]
    public string TransId { get; set; } = default!;

    /// <summary>
    /// 創建時間
    /// </summary>
    [JsonProperty, Column(Name = "created_at", DbType = "timestamp", ServerTime = DateTimeKind.Local, CanUpdate = false)]
    public DateTime? CreatedAt { get; set; }

    /// <summary>
    /// 更新時間
    /// </summary>
    [JsonProperty, Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
    public DateTime? UpdatedAt { get; set; }

    /// <summary>
    /// 积分关联会员表
    /// </summary>
    [JsonProperty, Navigate("CustomerId")]
    public LoyaltyCustomers Customer { get; set; } = default!;

    /// <summary>
    /// 積分兌換關聯訂單表
    /// </summary>
    [JsonProperty, Navigate("TransId")]
    public Transactions Transaction { get; set; } = default!;
}
