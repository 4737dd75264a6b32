/*
 * Maps one row of setting_stations through FreeSql and serializes it with Newtonsoft.Json,
 * including a DeviceTerminal navigation linked by the Terminal column. Creation and update
 * timestamps are filled from the database server's local time.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
    /// <summary>
    /// OptIn means a property without JsonProperty stays out of the JSON but is still mapped to a
    /// column.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Serializable]
    [Table(Name = "setting_stations")]
    public class SettingStations
    {
        /// <summary>
        /// PK ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string? Id { get; set; }

        /// <summary>
        /// Stored as tinyint and read as sbyte, so CallerId holds values from -128 to 127.
        /// </summary>
        [JsonProperty]
        [Column(Name = "caller_id", DbType = "tinyint")]
        public sbyte? CallerId { get; set; }

        /// <summary>
        /// Station name
        /// </summary>
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string? Name { get; set; }

        [JsonProperty]
        [Column(Name = "receipt_printer", DbType = "varchar(45)")]
        public string? ReceiptPrinter { get; set; }

        [JsonProperty]
        [Column(Name = "label_printer", DbType = "varchar(45)")]
        public string? LabelPrinter { get; set; }

        [JsonProperty]
        [Column(Name = "cash_drawer", DbType = "varchar(45)")]
        public string? CashDrawer { get; set; }

        [JsonProperty]
        [Column(Name = "sort", DbType = "int")]
        public int? Sort { get; set; }

        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }

        [JsonProperty]
        [Column(Name = "is_display_menu", DbType = "tinyint")]
        public sbyte? IsDisplayMenu { get; set; }

        [JsonProperty]
        [Column(Name = "screen_image", DbType = "varchar(200)")]
        public string? ScreenImage { get; set; }

        [JsonProperty]
        [Column(Name = "terminal", DbType = "varchar(45)")]
        public string? Terminal { get; set; }

        /// <summary>
        /// Expire is not nullable, unlike most columns here, so an unset value is stored as 0
        /// rather than NULL.
        /// </summary>
        [JsonProperty]
        [Column(Name = "expire", DbType = "int")]
        public int Expire { get; set; }

        /// <summary>
        /// CanUpdate = false keeps updates from overwriting the creation time.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Navigate uses Terminal as the key into DeviceTerminals, so this property has no column
        /// of its own.
        /// </summary>
        [JsonProperty]
        [Navigate(nameof(Terminal))]
        public DeviceTerminals? DeviceTerminal { get; set; }

    }
}
