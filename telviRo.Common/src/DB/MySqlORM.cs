/*
 * Builds one FreeSql client for MySQL/MariaDB, once, in the static constructor, from the [MYSQL]
 * section of config.ini, with a default for every part except the password. On insert, it fills
 * properties marked [Snowflake] that hold no string text with a Snowflake id. It then probes the
 * server with SELECT 1 to set SharedCache.IsMySQLConnected. Sort turns field names into orderings
 * by property name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FreeSql;
using FreeSql.Aop;
using SnowflakeID;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model.Common;
using telviRo.ShareData;

namespace telviRo.Common.DB
{
    /// <summary>
    /// MariaDB/MySQL, 连接来自 config.ini 的 [MYSQL]
    /// </summary>
    public static class MySqlORM
    {
        public static IFreeSql DB { get; }

        static MySqlORM()
        {
            string server = Read("Server", "127.0.0.1");
            string port = Read("Port", "3306");
            string database = Read("Database", "melravia_retail");
            string user = Read("User", "root");
            string password = INIFileHelper.IniReadValue("MYSQL", "Password");
            string connection = $"Server={server};Port={port};Database={database};User ID={user};Password={password};Charset=utf8mb4;AllowUserVariables=True";

            // [SYSTEM] MachineId is used when it parses as an unsigned number ("7" gives 7);
            // empty, negative or non-numeric text falls back to SharedCache.MachineId.
            ulong machineId = ulong.TryParse(INIFileHelper.IniReadValue("SYSTEM", "MachineId"), out ulong mid) ? mid : SharedCache.MachineId;

            DB = new FreeSqlBuilder()
                .UseConnectionString(DataType.MySql, connection)
                .UseAutoSyncStructure(true)
                .Build();

            DB.Aop.AuditValue += (sender, e) =>
            {
                if (e.AuditValueType == AuditValueType.Insert
                    && e.Property.GetCustomAttribute<SnowflakeAttribute>() != null
                    && string.IsNullOrEmpty(e.Value as string))
                {
                    e.Value = SnowflakeIDGenerator.GetCodeString(machineId);
                }
            };

            // On failure only the message is logged: IsMySQLConnected is not set here and DB is
            // still assigned, so callers must check the flag rather than expect an exception.
            try
            {
                DB.Ado.ExecuteNonQuery("SELECT 1");
                SharedCache.IsMySQLConnected = true;
            }
            catch (Exception ex)
            {
                LogRecorder.WriteLog(ex.Message);
            }
        }

        private static string Read(string key, string defaultValue)
        {
            string value = INIFileHelper.IniReadValue("MYSQL", key);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        /// <summary>
        /// 按属性名排序, direction 为 "desc" 时降序
        /// </summary>
        public static ISelect<T> Sort<T>(this ISelect<T> select, string direction, string field) where T : class
        {
            if (string.IsNullOrEmpty(field)) return select;
            // Any direction other than "desc" in any case, null and "asc" included, sorts
            // ascending; ("DESC", "Name") sorts by Name descending.
            return select.OrderByPropertyName(field, !string.Equals(direction, "desc", StringComparison.OrdinalIgnoreCase));
        }

        public static ISelect<T> Sort<T>(ISelect<T> select, List<SortConditionModel> conditions) where T : class
        {
            // Conditions apply in list order, each adding one more ordering, so the first entry is
            // the main sort key; an entry with an empty Field is skipped.
            foreach (var condition in conditions)
            {
                select = Sort(select, condition.Direction, condition.Field);
            }
            return select;
        }
    }
}
