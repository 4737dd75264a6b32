// Replacement for FreeSql (not served): public data types (filters, column info, table info, audit hook) of the replacement.
using System;
using System.Collections.Generic;
using System.Reflection;
using FreeSql.DataAnnotations;

namespace FreeSql
{
    /// <summary>
    /// Only MySql is offered; FreeSql's DataType lists many databases.
    /// </summary>
    public enum DataType { MySql }
}

namespace FreeSql.Aop
{
    public enum AuditValueType { Update, Insert }

    public class AuditValueEventArgs : EventArgs
    {
        internal AuditValueEventArgs(AuditValueType type, Internal.Model.ColumnInfo column, PropertyInfo property, object value)
        {
            AuditValueType = type;
            Column = column;
            Property = property;
            Value = value;
        }
        public AuditValueType AuditValueType { get; }
        public Internal.Model.ColumnInfo Column { get; }
        public PropertyInfo Property { get; }
        public object Value { get; set; }
    }
}

namespace FreeSql.Internal
{
    /// <summary>
    /// Empty here; FreeSql's GlobalFilter has Apply methods that register a filter added to every
    /// query.
    /// </summary>
    public class GlobalFilter
    {
    }
}

namespace FreeSql.Internal.Model
{
    public class ColumnInfo
    {
        public string CsName { get; internal set; }
        public ColumnAttribute Attribute { get; internal set; }
    }

    public enum DynamicFilterLogic { And, Or }

    public enum DynamicFilterOperator
    {
        Contains, StartsWith, EndsWith, NotContains, NotStartsWith, NotEndsWith,
        Equal, Equals, Eq, NotEqual,
        GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual,
        Range, DateRange, Between, Any, NotAny
    }

    public class DynamicFilterInfo
    {
        public string Field { get; set; }
        public DynamicFilterOperator Operator { get; set; }
        public object Value { get; set; }
        public DynamicFilterLogic Logic { get; set; }
        public List<DynamicFilterInfo> Filters { get; set; } = new List<DynamicFilterInfo>();
    }
}

namespace FreeSql.DatabaseModel
{
    public class DbTableInfo
    {
        public string Name { get; internal set; }
    }
}

namespace FreeSql.Extensions.QueryData
{
    public static class QueryDataExtensions
    {
    }
}
