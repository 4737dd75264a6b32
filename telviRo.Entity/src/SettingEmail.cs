/*
 * Maps the SMTP account settings in setting_email: server host, port, SSL switch, sender, login
 * name and password, with each row keyed by a string Id.
 */
using System;
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace telviRo.Entity
{
        [Serializable]
        [JsonObject(MemberSerialization.OptIn)]
        [Table(Name = "setting_email")]
        public class SettingEmail
        {
            [JsonProperty][Snowflake][Column(Name = "id", DbType = "varchar(45)", IsPrimary = true)] public string Id { get; set; }

        /// <summary>
        /// A bool over a tinyint column, so FreeSql converts between the .NET flag and the numeric
        /// value stored in the database.
        /// </summary>
        [JsonProperty][Column(Name = "is_ssl", DbType = "tinyint")] 
             public bool  IsSSL {get;set;}

        [JsonProperty][Column(Name = "name", DbType = "varchar(45)")] 
             public string Name {get;set;}

        [JsonProperty][Column(Name = "password", DbType = "varchar(145)")] 
             public string Password {get;set;}

        /// <summary>
        /// Non-nullable int, so a new object has Port 0 until it is set.
        /// </summary>
        [JsonProperty][Column(Name = "port", DbType = "int")] 
             public int  Port {get;set;}

        [JsonProperty][Column(Name = "sender", DbType = "varchar(145)")] 
             public string Sender {get;set;}

        [JsonProperty][Column(Name = "smtp", DbType = "varchar(100)")] 
             public string Smtp {get;set;}

        [JsonProperty][Column(Name = "username", DbType = "varchar(145)")] 
             public string Username {get;set;}

           }
}
