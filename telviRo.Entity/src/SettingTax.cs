/*
 * Maps one tax setting row of setting_tax through FreeSql and serializes it to JSON through opt-in
 * properties.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
    [JsonObject(MemberSerialization.OptIn)]
    [Serializable]
    [Table(Name = "setting_tax")]
    public class SettingTax
    {
        /// <summary>
        /// PK ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string? Id { get; set; }

        [JsonProperty]
        [Column(Name = "is_tax_include", DbType = "tinyint")]
        public sbyte? IsTaxInclude { get; set; }

        /// <summary>
        /// IsDefault is non-nullable, so a row built without it is saved as 0.
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_default", DbType = "tinyint")]
        public sbyte IsDefault { get; set; }

        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string? Name { get; set; }

        [JsonProperty]
        [Column(Name = "sort", DbType = "int")]
        public int? Sort { get; set; }

        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// Value has no DbType, so FreeSql derives the column type from decimal. It is required and
        /// defaults to 0.
        /// </summary>
        [JsonProperty]
        [Column(Name = "value")]
        public decimal Value { get; set; }

    }
}
