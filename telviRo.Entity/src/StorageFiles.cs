/*
 * Maps storage_files rows, which keep uploaded file content alongside its name and path. Every
 * property is opt-in serialized, the binary content included. Timestamps are set from database
 * server time.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// Uploaded files(storage_files)
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "storage_files")]
    public class StorageFiles
    {
        /// <summary>
        /// PK ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        [JsonProperty]
        [Column(Name = "name", DbType = "varchar(100)")]
        public string Name { get; set; }

        /// <summary>
        /// Limited to 245 characters by the column type.
        /// </summary>
        [JsonProperty]
        [Column(Name = "path", DbType = "varchar(245)")]
        public string Path { get; set; }

        /// <summary>
        /// The whole file is stored in the row as a longblob, so a query that selects all columns
        /// loads every byte. Newtonsoft writes a byte array as a Base64 string.
        /// </summary>
        [JsonProperty]
        [Column(Name = "file", DbType = "longblob")]
        public byte[] File { get; set; }

        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Set from server time on both insert and update. created_at is written only on insert.
        /// </summary>
        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
