using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// 设备钱箱表
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "device_cash_drawers")]
    public partial class DeviceCashDrawers
    {
        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// 型号
        /// 1.发票机型，2.扫描仪型
        /// </summary>
        [JsonProperty]
        [Column(Name = "type", DbType = "tinyint")]
        public sbyte Type { get; set; }

        /// <summary>
        /// 机型
        /// </summary>
        [JsonProperty]
        [Column(Name = "model", DbType = "varchar(45)")]
        public string Model { get; set; }

        /// <summary>
        /// ip
        /// </summary>
        [JsonProperty]
        [Column(Name = "ip", DbType = "varchar(45)")]
        public string Ip { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        [JsonProperty]
        [Column(Name = "port", DbType = "int")]
        public int Port { get; set; }

        /// <summary>
        /// 打印机名称
        /// </summary>
        [JsonProperty]
        [Column(Name = "printer_name", DbType = "varchar(45)")]
        public string PrinterName { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        [JsonProperty]
        [Column(Name = "sort", DbType = "int")]
        public int? Sort { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty]
        [Column(Name = "title", DbType = "varchar(45)")]
        public string Title { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
