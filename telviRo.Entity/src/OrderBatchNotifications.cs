/*
 * Records a message tied to a batch as a row of order_batch_notifications, with the batch code,
 * the terminal name and a 0/1 read flag. Unlike the Snowflake string keys elsewhere, the key is a
 * database identity. Both timestamps are left entirely to the database.
 */
using System;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;
namespace telviRo.Entity
{
    /// <summary>
    /// 班次通知类型
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
	[Table(Name = "order_batch_notifications")]
    public class OrderBatchNotifications
    {
		
		/// <summary>
		/// Auto-increment key: FreeSql omits it on insert, and the database assigns the value.
		/// </summary>
		[JsonProperty] 
		[Column(Name = "id",DbType = "int unsigned",IsPrimary = true,IsIdentity = true)]
        public uint Id { get; set; }
		
		/// <summary>
		/// 班次id
		/// </summary>
		[JsonProperty] 
		[Column(Name = "batch_id",DbType = "varchar(45)")]
        public string BatchId { get; set; }
		
		/// <summary>
		/// 班次序号
		/// </summary>
		[JsonProperty] 
		[Column(Name = "code",DbType = "varchar(45)")]
        public string Code { get; set; }
		
		/// <summary>
		/// 是否已读 0：否1：是
		/// </summary>
		[JsonProperty] 
		[Column(Name = "is_read",DbType = "tinyint")]
        public sbyte IsRead { get; set; }
		
		/// <summary>
		/// 班次日志
		/// </summary>
		[JsonProperty] 
		[Column(Name = "message",DbType = "text")]
        public string Message { get; set; }
		
		/// <summary>
		/// 终端名称
		/// </summary>
		[JsonProperty] 
		[Column(Name = "Terminal_name",DbType = "varchar(45)")]
        public string TerminalName { get; set; }
		
		/// <summary>
		/// 创建时间
		/// </summary>
		[JsonProperty] 
		[Column(Name = "created_at",CanInsert = false,CanUpdate = false,DbType = "timestamp")]
        public DateTime CreatedAt { get; set; }
		
		/// <summary>
		/// Like CreatedAt, it is excluded from both inserts and updates, so a value set in code is
		/// never written and only reads fill it.
		/// </summary>
		[JsonProperty] 
		[Column(Name = "updated_at",CanInsert = false,CanUpdate = false,DbType = "timestamp")]
        public DateTime UpdatedAt { get; set; }
    }
}
