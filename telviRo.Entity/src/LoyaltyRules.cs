/*
 * Maps each row of loyalty_rules to a name, a text body and a description, with no status or
 * timestamp columns.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity;

/// <summary>
/// 规则积分表(loyalty_rules)
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
[Table(Name = "loyalty_rules")]
public class LoyaltyRules
{

    /// <summary>
    /// 主键
    /// </summary>
    [JsonProperty, Snowflake, Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
    public string Id { get; set; } = default!;


    [JsonProperty, Column(Name = "name", DbType = "varchar(45)")]
    public string Name { get; set; } = default!;


    /// <summary>
    /// Mapped to a text column, so unlike the varchar(245) Data of LoyaltyPromotions, its length is
    /// not held to 245.
    /// </summary>
    [JsonProperty, Column(Name = "data", DbType = "text")]
    public string Data { get; set; } = default!;


    [JsonProperty, Column(Name = "discription", DbType = "varchar(245)")]
    public string Discription { get; set; } = default!;
}
