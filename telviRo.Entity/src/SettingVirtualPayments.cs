/*
 * Maps the setting_virtual_payments table for FreeSql and Newtonsoft.Json. Serialization is
 * opt-in, but every property carries JsonProperty, so all six are written. Both timestamps take
 * their values from database server time.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// Virtual payments(setting_virtual_payments)
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "setting_virtual_payments")]
    public class SettingVirtualPayments
    {
        /// <summary>
        /// PK ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable int, so a row may have no sort position.
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort", DbType = "int")]
        public int? Sort { get; set; }

        /// <summary>
        /// sbyte? mirrors the signed tinyint column, so stored values range from -128 to 127, and
        /// null is allowed.
        /// </summary>
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        /// <summary>
        /// CanUpdate = false keeps updates from overwriting the creation time.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
