// Replacement for FreeSql (not served): mapping attributes read by the linq2db-backed replacement.
using System;

namespace FreeSql.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Has fewer options than FreeSql's ColumnAttribute, which also has settings such as
    /// IsNullable, StringLength and MapType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ColumnAttribute : Attribute
    {
        public string Name { get; set; }
        public string DbType { get; set; }
        public bool IsPrimary { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsIgnore { get; set; }
        public bool CanInsert { get; set; } = true;
        public bool CanUpdate { get; set; } = true;
        public DateTimeKind ServerTime { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NavigateAttribute : Attribute
    {
        public NavigateAttribute(string bind) { Bind = bind; }
        public string Bind { get; set; }
        public string TempPrimary { get; set; }
    }
}
