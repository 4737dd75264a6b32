/*
 * Maps each row of loyalty_promotions for FreeSql, and because of the OptIn JSON setting,
 * Newtonsoft serializes only members tagged JsonProperty, which here is all of them. A promotion
 * holds a title, a free-text Data column, a type byte and a status, with an optional window from
 * StartDate to ExpiredDate. CreatedAt and UpdatedAt take the database server's local time, and
 * CreatedAt is left out of updates.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity;

/// <summary>
/// 积分促销表(loyalty_promotions)
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
[Table(Name = "loyalty_promotions")]
public class LoyaltyPromotions
{

    /// <summary>
    /// Primary key, stored as a varchar(45) string with the Snowflake attribute rather than as a
    /// numeric identity.
    /// </summary>
    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
    public string Id { get; set; } = default!;

    /// <summary>
    /// 註釋
    /// </summary>
    [JsonProperty, Column(Name = "data", DbType = "varchar(245)")]
    public string Data { get; set; } = default!;

    /// <summary>
    /// 過期時間
    /// </summary>
    [JsonProperty, Column(Name = "expired_date", DbType = "datetime")]
    public DateTime? ExpiredDate { get; set; }

    /// <summary>
    /// 開始時間
    /// </summary>
    [JsonProperty, Column(Name = "start_date", DbType = "datetime")]
    public DateTime? StartDate { get; set; }


    /// <summary>
    /// Unlike Status in the log tables, this is non-nullable, so an object inserted without setting
    /// it writes 0 rather than NULL.
    /// </summary>
    [JsonProperty, Column(Name = "status", DbType = "tinyint")]
    public sbyte Status { get; set; }

    /// <summary>
    /// 標題
    /// </summary>
    [JsonProperty, Column(Name = "title", DbType = "varchar(45)")]
    public string Title { get; set; } = default!;

    /// <summary>
    /// 促銷類型（1:积分倍数）
    /// </summary>
    [JsonProperty, Column(Name = "type", DbType = "tinyint unsigned")]
    public byte Type { get; set; }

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

}
