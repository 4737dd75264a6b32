using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity;

/// <summary>
/// 积分记录表(loyalty_points_logs)
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
[Table(Name = "loyalty_points_logs")]
public class LoyaltyPointsLogs
{

    /// <summary>
    /// 主键
    /// </summary>
    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
    public string Id { get; set; } = default!;

    /// <summary>
    /// 成本
    /// </summary>
    [JsonProperty, Column(Name = "cost")]
    public decimal? Cost { get; set; }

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
    /// 积分类型 【1：增加积分 2：退回积分 0：减积分】
    /// </summary>
    [JsonProperty, Column(Name = "type", DbType = "tinyint")]
    public sbyte? Type { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    [JsonProperty, Column(Name = "status", DbType = "tinyint")]
    public sbyte? Status { get; set; }

    /// <summary>
    /// 交易id
    /// </summary>
    [JsonProperty, Column(Name = "trans_id", DbType = "varchar(45)")]
    public string? TransId { get; set; }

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
}
