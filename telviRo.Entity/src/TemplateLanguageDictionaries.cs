/*
 * Maps one translated word of the print templates. The same Key appears in one row per Language
 * index, and Value holds that language's text.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace telviRo.Entity
{
    /// <summary>
    /// Words of the print templates in each language(template_language_dictionaries)
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    [Table(Name = "template_language_dictionaries")]
    public class TemplateLanguageDictionaries
    {
        /// <summary>
        /// PK ID
        /// </summary>
        [JsonProperty]
        [Snowflake]
        [Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)]
        public string Id { get; set; }

        /// <summary>
        /// Lookup key shared by every language's row for the same word, up to 100 characters.
        /// </summary>
        [JsonProperty]
        [Column(Name = "key", DbType = "varchar(100)")]
        public string Key { get; set; }

        /// <summary>
        /// Language index
        /// </summary>
        [JsonProperty]
        [Column(Name = "language", DbType = "int")]
        public int Language { get; set; }

        /// <summary>
        /// The text used for this Key in this row's Language, capped at 245 characters.
        /// </summary>
        [JsonProperty]
        [Column(Name = "value", DbType = "varchar(245)")]
        public string Value { get; set; }

        [JsonProperty]
        [Column(Name = "created_at", DbType = "timestamp", CanUpdate = false, ServerTime = DateTimeKind.Local)]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty]
        [Column(Name = "updated_at", DbType = "timestamp", ServerTime = DateTimeKind.Local)]
        public DateTime? UpdatedAt { get; set; }
    }
}
