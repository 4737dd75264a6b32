/*
 * Maps one row of the device_printers table to a FreeSql entity that Newtonsoft.Json can also
 * write. The class opts in to JSON, so only members tagged JsonProperty are serialized, and every
 * member shown here is tagged. A printer points at one DevicePrintersTemplates row through
 * TemplateId, and that template lists its DevicePrintersTemplatesModules by the same key, so a
 * query can reach the modules from a printer through its template.
 */
using FreeSql;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "device_printers")]
    public class DevicePrinters
    {
        /// <summary>
        /// String primary key, stored as varchar(45) and tagged Snowflake; no other column here
        /// forms part of the key.
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }
        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte Type { get; set; }//类型 Type 1=网络打印机 2=串口打印机 4=视频打印机 8=厨房网络打印机
        /// <summary>
        /// Nullable, so a row may carry no connection type at all; Type and ComType are separate
        /// columns, so a printer's role and its link are stored independently.
        /// </summary>
        [JsonProperty]
        [Column(Name = "com_type", DbType = "tinyint unsigned")]
        public byte? ComType { get; set; }//connection type,1=LAN,2=RS232,3=USB,4=BlueTooth
        [JsonProperty]
        [Column(Name = "is_preview", DbType = "tinyint unsigned")]
        public sbyte IsPreview { get; set; }//是否预览
        [JsonProperty]
        [Column(Name = "ip", DbType = "varchar(45)")]
        public string Ip { get; set; }
        [JsonProperty]
        [Column(Name = "port", DbType = "int")]
        public int Port { get; set; }
        [JsonProperty]
        [Column(Name = "language", DbType = "varchar(45)")]
        public string Language { get; set; }
        [JsonProperty]
        [Column(Name = "manufacturer", DbType = "varchar(45)")]
        public string Manufacturer { get; set; }
        [JsonProperty]
        [Column(Name = "model", DbType = "varchar(45)")]
        public string Model { get; set; }
        /// <summary>
        /// No DbType is given, so FreeSql derives the column type from the int property itself.
        /// </summary>
        [JsonProperty]
        [Column(Name = "paper_size")]
        public int PaperSize { get; set; }
        [JsonProperty]
        [Column(Name = "printer_name", DbType = "varchar(45)")]
        public string PrinterName { get; set; }
        [JsonProperty]
        [Column(Name = "misc", DbType = "text")]
        public string Misc { get; set; }
        /// <summary>
        /// Nullable unsigned sort key; a printer with no position keeps Sort as null rather than 0.
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort", DbType = "int unsigned")]
        public uint? Sort { get; set; }
        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }
        [JsonProperty]
        [Column(Name = "com_name", DbType = "varchar(45)")]
        public string COMName { get; set; }
        [JsonProperty]
        [Column(Name = "com_rate", DbType = "int unsigned")]
        public int? COMRate { get; set; }//COM port rate
        [JsonProperty]
        [Column(Name = "template_id", DbType = "varchar(45)")]
        public string TemplateId { get; set; }//模板ID
        [JsonProperty]
        [Column(Name = "status", DbType = "tinyint")]
        public sbyte? Status { get; set; }
        /// <summary>
        /// FreeSql fills this with the database server's local time on insert, and CanUpdate =
        /// false keeps later updates from rewriting it.
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp",
            ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Also stamped with server local time by FreeSql, but unlike CreatedAt it is rewritten on
        /// update, and it is nullable.
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp",
            ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }

        /// <summary>
        /// Many-to-one link: FreeSql matches TemplateId against the primary key of
        /// DevicePrintersTemplates. The property is not virtual, so it stays null unless a query
        /// includes it, and a printer serialized without it loaded carries a null Template.
        /// </summary>
        [JsonProperty]

        [Navigate(nameof(TemplateId))]
        public DevicePrintersTemplates Template { get; set; }
    }
}
