// Replacement for FreeSql (not served): IFreeSql over linq2db + MySqlConnector (connections, ambient transaction, table sync, Ado, DbFirst, Aop).
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using TableAttribute = FreeSql.DataAnnotations.TableAttribute;
using System.Text.RegularExpressions;
using System.Threading;
using FreeSql.Aop;
using FreeSql.DatabaseModel;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.MySql;
using LinqToDB.Mapping;

namespace FreeSql
{
    internal class FreeSqlOrm : IFreeSql, IAdo, IDbFirst, IAop
    {
        private readonly DataOptions _options;
        private readonly bool _autoSync;
        private readonly HashSet<Type> _synced = new HashSet<Type>();
        private readonly ThreadLocal<DataConnection> _ambient = new ThreadLocal<DataConnection>();

        public FreeSqlOrm(string connectionString, bool autoSync)
        {
            var schema = new MappingSchema();
            schema.AddMetadataReader(new FreeSqlMetadataReader());
            _options = new DataOptions().UseMySql(connectionString, MySqlVersion.MariaDB10, MySqlProvider.MySqlConnector).UseMappingSchema(schema);
            _autoSync = autoSync;
        }

        public event EventHandler<AuditValueEventArgs> AuditValue;

        public IAdo Ado => this;
        public IDbFirst DbFirst => this;
        public IAop Aop => this;

        internal T Run<T>(Func<DataConnection, T> work)
        {
            var ambient = _ambient.Value;
            if (ambient != null) return work(ambient);
            using var dc = new DataConnection(_options);
            return work(dc);
        }

        public void Transaction(Action handler)
        {
            if (_ambient.Value != null)
            {
                handler();
                return;
            }
            using var dc = new DataConnection(_options);
            dc.BeginTransaction();
            _ambient.Value = dc;
            try
            {
                handler();
                dc.CommitTransaction();
            }
            catch
            {
                dc.RollbackTransaction();
                throw;
            }
            finally
            {
                _ambient.Value = null;
            }
        }

        internal object Audit(AuditValueType type, ColMeta col, object value)
        {
            var handler = AuditValue;
            if (handler == null) return value;
            var args = new AuditValueEventArgs(type, col.Info, col.Prop, value);
            handler(this, args);
            return args.Value;
        }

        internal void Sync(Type type)
        {
            if (!_autoSync || type == typeof(object)) return;
            lock (_synced)
            {
                if (_synced.Contains(type)) return;
                var meta = TableMeta.Get(type);
                if (meta.Columns.Count == 0) return;
                using (var dc = new DataConnection(_options))
                {
                    var existing = dc.Query(r => (Name: r.GetString(0), Type: r.GetString(1), Nullable: r.GetString(2) == "YES"),
                        "SELECT COLUMN_NAME, COLUMN_TYPE, IS_NULLABLE FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @t",
                        new DataParameter("t", meta.Name)).ToDictionary(c => c.Name, StringComparer.OrdinalIgnoreCase);
                    if (existing.Count == 0)
                    {
                        var defs = meta.Columns.Select(ColumnDdl).ToList();
                        if (meta.Primary.Count > 0)
                            defs.Add("PRIMARY KEY (" + string.Join(", ", meta.Primary.Select(c => "`" + c.Name + "`")) + ")");
                        dc.Execute($"CREATE TABLE IF NOT EXISTS `{meta.Name}` (\n  {string.Join(",\n  ", defs)}\n) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci");
                    }
                    else
                    {
                        // When another type in the assembly maps this table under a name that
                        // matches it without underscores, existing columns are never modified, and
                        // a failing MODIFY is swallowed; FreeSql's structure sync makes neither
                        // exception.
                        var owner = type.Assembly.GetTypes().FirstOrDefault(t => t != type && t.GetCustomAttribute<TableAttribute>()?.Name == meta.Name
                            && string.Equals(t.Name, meta.Name.Replace("_", ""), StringComparison.OrdinalIgnoreCase));
                        foreach (var col in meta.Columns)
                        {
                            if (!existing.TryGetValue(col.Name, out var have))
                                dc.Execute($"ALTER TABLE `{meta.Name}` ADD COLUMN {ColumnDdl(col)}");
                            else if (owner == null && (NormalType(have.Type) != NormalType(ColumnType(col)) || have.Nullable == NotNull(col)))
                            {
                                try { dc.Execute($"ALTER TABLE `{meta.Name}` MODIFY COLUMN {ColumnDdl(col)}"); }
                                catch (Exception) { }
                            }
                        }
                    }
                }
                _synced.Add(type);
            }
        }

        private static string ColumnType(ColMeta col) => string.IsNullOrEmpty(col.Attr.DbType) ? ClrDbType(col.Prop.PropertyType) : col.Attr.DbType;

        private static string NormalType(string type)
        {
            type = Regex.Replace(type.Trim().ToLowerInvariant(), @"\s+(not\s+)?null.*$|\s+auto_increment.*$", "");
            type = Regex.Replace(type, @"^(tinyint|smallint|mediumint|int|bigint)\(\d+\)", "$1");
            return Regex.Replace(type, @"\s+", " ");
        }

        private static bool NotNull(ColMeta col)
        {
            var upper = ColumnType(col).ToUpperInvariant();
            if (upper.Contains("NOT NULL")) return true;
            if (upper.Contains("NULL")) return false;
            var t = col.Prop.PropertyType;
            return col.IsPrimary || col.IsIdentity || (t.IsValueType && Nullable.GetUnderlyingType(t) == null);
        }

        private static string ColumnDdl(ColMeta col)
        {
            var type = ColumnType(col);
            var upper = type.ToUpperInvariant();
            var sb = "`" + col.Name + "` " + type;
            if (!upper.Contains("NULL"))
            {
                var notNull = NotNull(col);
                sb += notNull ? " NOT NULL" : " NULL";
                if (notNull && upper.StartsWith("TIMESTAMP") && !upper.Contains("DEFAULT")) sb += " DEFAULT CURRENT_TIMESTAMP";
            }
            if (col.IsIdentity && !upper.Contains("AUTO_INCREMENT")) sb += " AUTO_INCREMENT";
            return sb;
        }

        private static string ClrDbType(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t.IsEnum) return "int";
            if (t == typeof(bool)) return "bit(1)";
            if (t == typeof(sbyte)) return "tinyint(3)";
            if (t == typeof(byte)) return "tinyint(3) unsigned";
            if (t == typeof(short)) return "smallint(6)";
            if (t == typeof(ushort)) return "smallint(5) unsigned";
            if (t == typeof(int)) return "int(11)";
            if (t == typeof(uint)) return "int(10) unsigned";
            if (t == typeof(long)) return "bigint(20)";
            if (t == typeof(ulong)) return "bigint(20) unsigned";
            if (t == typeof(float)) return "float";
            if (t == typeof(double)) return "double";
            if (t == typeof(decimal)) return "decimal(10,2)";
            if (t == typeof(DateTime) || t == typeof(DateTimeOffset)) return "datetime(3)";
            if (t == typeof(TimeSpan)) return "time";
            if (t == typeof(Guid)) return "char(36)";
            if (t == typeof(byte[])) return "varbinary(255)";
            return "varchar(255)";
        }

        public ISelect<T1> Select<T1>() where T1 : class
        {
            Sync(typeof(T1));
            return new SelectImpl<T1>(this);
        }

        public ISelect<T1> Select<T1>(object dywhere) where T1 : class => Select<T1>().WhereDynamic(dywhere);

        public ISelect<T1> Queryable<T1>() where T1 : class => Select<T1>();

        public IUpdate<T1> Update<T1>() where T1 : class
        {
            Sync(typeof(T1));
            return new UpdateImpl<T1>(this);
        }

        public IUpdate<T1> Update<T1>(object dywhere) where T1 : class => ((UpdateImpl<T1>)Update<T1>()).WhereDynamic(dywhere);

        public IDelete<T1> Delete<T1>() where T1 : class
        {
            Sync(typeof(T1));
            return new DeleteImpl<T1>(this);
        }

        public IDelete<T1> Delete<T1>(object dywhere) where T1 : class => ((DeleteImpl<T1>)Delete<T1>()).WhereDynamic(dywhere);

        public IInsert<T1> Insert<T1>(T1 source) where T1 : class => Insert(new List<T1> { source });

        public IInsert<T1> Insert<T1>(List<T1> source) where T1 : class
        {
            Sync(typeof(T1));
            return new InsertImpl<T1>(this, source);
        }

        public IBaseRepository<TEntity> GetRepository<TEntity>() where TEntity : class
        {
            Sync(typeof(TEntity));
            return new Repository<TEntity>(this);
        }

        public int ExecuteNonQuery(string cmdText, object parms = null) => Run(dc => new CommandInfo(dc, cmdText, parms).Execute());

        public DataTable ExecuteDataTable(string cmdText, object parms = null) => Run(dc =>
        {
            using var reader = new CommandInfo(dc, cmdText, parms).ExecuteReader();
            var table = new DataTable();
            table.Load(reader.Reader);
            return table;
        });

        public List<T> Query<T>(string cmdText, object parms = null) => Run(dc =>
        {
            if (typeof(T) != typeof(object)) return new CommandInfo(dc, cmdText, parms).Query<T>().ToList();
            using var reader = new CommandInfo(dc, cmdText, parms).ExecuteReader();
            var r = reader.Reader;
            var list = new List<T>();
            while (r.Read())
            {
                IDictionary<string, object> row = new ExpandoObject();
                for (var i = 0; i < r.FieldCount; i++) row[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
                list.Add((T)row);
            }
            return list;
        });

        /// <summary>
        /// Only Name is filled in; FreeSql's DbFirst also reports each table's schema, type,
        /// comment and columns.
        /// </summary>
        public List<DbTableInfo> GetTablesByDatabase(params string[] database) => Run(dc =>
            dc.Query(r => new DbTableInfo { Name = r.GetString(0) },
                "SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA IN (" + string.Join(",", database.Select((d, i) => "@d" + i)) + ") AND TABLE_TYPE = 'BASE TABLE' ORDER BY TABLE_NAME",
                database.Select((d, i) => new DataParameter("d" + i, d)).ToArray()).ToList());

        public void Dispose() => _ambient.Dispose();
    }
}
