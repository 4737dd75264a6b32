/*
 * Maps a device_terminals row: one terminal's connection details, identifiers, and pinpad and
 * signature settings, serializable with Newtonsoft.Json's opt-in mode. Unlike DevicePrinters it
 * declares no navigation property, so nothing else is loaded with it. Several values that look
 * numeric, such as baud rate, port and time-out, are kept as strings, so parsing them falls to the
 * code that reads them.
 */
using FreeSql;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "device_terminals")]
    public class DeviceTerminals
    {
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }
        [JsonProperty]
        [Column(Name = "additional", DbType = "varchar(45)")]
        public string Additional { get; set; }
        /// <summary>
        /// Baud rate is a varchar(45), so any text up to 45 characters is accepted, for example
        /// "9600".
        /// </summary>
        [JsonProperty]
        [Column(Name = "baud_rate", DbType = "varchar(45)")]
        public string BaudRate { get; set; }
        [JsonProperty]
        [Column(Name = "communication_type", DbType = "varchar(45)")]
        public string CommunicationType { get; set; }
        [JsonProperty]
        [Column(Name = "ip", DbType = "varchar(45)")]
        public string Ip { get; set; }
        [JsonProperty]
        [Column(Name = "manufacturer", DbType = "varchar(45)")]
        public string Manufacturer { get; set; }
        [JsonProperty]
        [Column(Name = "mid", DbType = "varchar(100)")]
        public string Mid { get; set; }
        [JsonProperty]
        [Column(Name = "account_number", DbType = "varchar(100)")]
        public string AccountNumber { get; set; }
        [JsonProperty]
        [Column(Name = "model", DbType = "varchar(45)")]
        public string Model { get; set; }
        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(45)")]
        public string Name { get; set; }
        /// <summary>
        /// The pinpad and other flag columns are nullable tinyints, so each can hold null as a
        /// state separate from 0.
        /// </summary>
        [JsonProperty]
        [Column(Name = "pinpad_signature", DbType = "tinyint")]
        public sbyte? PinpadSignature { get; set; }
        [JsonProperty]
        [Column(Name = "is_screen_pinpad", DbType = "tinyint")]
        public sbyte? IsScreenPinpad { get; set; }
        [JsonProperty]
        [Column(Name = "pinpad_tip_adjustment", DbType = "tinyint")]
        public sbyte? PinpadTipAdjustment { get; set; }
        /// <summary>
        /// Port is text here, while DevicePrinters.Port is an int, so moving a port value between
        /// the two needs a conversion.
        /// </summary>
        [JsonProperty]
        [Column(Name = "port", DbType = "varchar(45)")]
        public string Port { get; set; }

        /// <summary>
        /// Serial port name, kept apart from Ip and Port so a row can record both a network and a
        /// serial connection.
        /// </summary>
        [JsonProperty]
        [Column(Name = "serial_port", DbType = "varchar(45)")]
        public string SerialPort { get; set; }

        [JsonProperty]
        [Column(Name = "sort", DbType = "int")]
        public int? Sort { get; set; }
        [JsonProperty]
        [Column(Name = "is_stand_alone", DbType = "tinyint")]
        public sbyte? IsStandAlone { get; set; }
        [JsonProperty]
        [Column(Name = "is_signature", DbType = "tinyint")]
        public sbyte? IsSignature { get; set; }
        /// <summary>
        /// No DbType, so FreeSql's default decimal mapping sets the column's precision; the
        /// property is non-nullable and reads as 0 on a new object.
        /// </summary>
        [JsonProperty]
        [Column(Name = "signature_amount")]
        public decimal SignatureAmount { get; set; }
        [JsonProperty]
        [Column(Name = "signature_permission", DbType = "varchar(100)")]
        public string SignaturePermission { get; set; }
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }
        /// <summary>
        /// Time-out is stored as text, so no unit or range is enforced by this class.
        /// </summary>
        [JsonProperty]
        [Column(Name = "time_out", DbType = "varchar(45)")]
        public string TimeOut { get; set; }
        /// <summary>
        /// Unlike the other flags, IsLog is non-nullable, so it is 0 on a new object and has no
        /// null state.
        /// </summary>
        [JsonProperty]
        [Column(Name = "is_log", DbType = "tinyint")]
        public sbyte IsLog { get; set; }

        /// <summary>
        /// Stamped with server local time on insert and left out of updates; nullable here, whereas
        /// DevicePrinters uses a non-nullable CreatedAt.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp",
            ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime? CreatedAt { get; set; }
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp",
            ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
