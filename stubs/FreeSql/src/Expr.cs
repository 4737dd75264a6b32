// Replacement for FreeSql (not served): expression helpers (key conditions, value boxing, dynamic filters) for the linq2db-backed builders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using FreeSql.Internal.Model;

namespace FreeSql
{
    internal static class Expr
    {
        public static Expression Strip(Expression e)
        {
            while (e is UnaryExpression u && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked || u.NodeType == ExpressionType.Quote))
                e = u.Operand;
            return e;
        }

        public static MemberExpression LeftMember(Expression e, ParameterExpression p)
        {
            e = Strip(e);
            if (e is MemberExpression m && m.Expression == p) return m;
            return e is BinaryExpression b ? LeftMember(b.Left, p) : null;
        }

        public static object ChangeType(object value, Type type)
        {
            var ut = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null) return null;
            if (ut.IsInstanceOfType(value)) return value;
            if (value is string s && ut != typeof(string) && string.IsNullOrWhiteSpace(s)) return null;
            if (ut.IsEnum) return value is string es ? Enum.Parse(ut, es, true) : Enum.ToObject(ut, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (ut == typeof(Guid)) return Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
            if (ut == typeof(bool) && value is string bs && (bs == "0" || bs == "1")) return bs == "1";
            if (ut == typeof(string)) return value is IFormattable f && value is not IConvertible ? f.ToString(null, CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, ut, CultureInfo.InvariantCulture);
        }

        public static Expression Box(object value, Type type)
        {
            var boxType = typeof(StrongBox<>).MakeGenericType(type);
            var box = Activator.CreateInstance(boxType, ChangeType(value, type));
            return Expression.Field(Expression.Constant(box), "Value");
        }

        public static Expression<Func<T, bool>> InList<T>(PropertyInfo prop, IEnumerable<object> values)
        {
            var p = Expression.Parameter(typeof(T), "a");
            var pt = prop.PropertyType;
            var arr = Array.CreateInstance(pt, values.Count());
            var i = 0;
            foreach (var v in values) arr.SetValue(ChangeType(v, pt), i++);
            var contains = typeof(Enumerable).GetMethods().First(m => m.Name == "Contains" && m.GetParameters().Length == 2).MakeGenericMethod(pt);
            var body = Expression.Call(contains, Expression.Constant(arr, pt.MakeArrayType()), Expression.Property(p, prop));
            return Expression.Lambda<Func<T, bool>>(body, p);
        }

        public static Expression<Func<T, bool>> KeyWhere<T>(object dywhere)
        {
            if (dywhere == null) return null;
            var meta = TableMeta.Get(typeof(T));
            var p = Expression.Parameter(typeof(T), "a");
            if (dywhere is T entity)
            {
                Expression body = null;
                foreach (var c in meta.Primary)
                {
                    var eq = Expression.Equal(Expression.Property(p, c.Prop), Box(c.Prop.GetValue(entity), c.Prop.PropertyType));
                    body = body == null ? eq : Expression.AndAlso(body, eq);
                }
                return Expression.Lambda<Func<T, bool>>(body ?? Expression.Constant(false), p);
            }
            var pk = meta.Primary.FirstOrDefault()?.Prop ?? throw new Exception($"{typeof(T).Name} has no primary key");
            if (dywhere is IEnumerable list && dywhere is not string)
            {
                var items = list.Cast<object>().ToList();
                if (items.Count > 0 && items[0] is T)
                {
                    var parts = items.Select(x => KeyWhere<T>(x)).ToList();
                    Expression body = null;
                    foreach (var part in parts)
                    {
                        var b = new Rebind(part.Parameters[0], p).Visit(part.Body);
                        body = body == null ? b : Expression.OrElse(body, b);
                    }
                    return Expression.Lambda<Func<T, bool>>(body ?? Expression.Constant(false), p);
                }
                return InList<T>(pk, items);
            }
            return Expression.Lambda<Func<T, bool>>(Expression.Equal(Expression.Property(p, pk), Box(dywhere, pk.PropertyType)), p);
        }

        public static Expression<Func<T, bool>> Not<T>(Expression<Func<T, bool>> e) => e == null ? null : Expression.Lambda<Func<T, bool>>(Expression.Not(e.Body), e.Parameters);

        public static Expression Path(Expression root, string path)
        {
            var e = root;
            foreach (var name in path.Split('.'))
            {
                var prop = e.Type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new Exception($"{e.Type.Name} has no property {name}");
                e = Expression.Property(e, prop);
            }
            return e;
        }

        public static Expression<Func<T, bool>> DynamicFilter<T>(DynamicFilterInfo filter)
        {
            var p = Expression.Parameter(typeof(T), "a");
            var body = Node(p, filter);
            return body == null ? null : Expression.Lambda<Func<T, bool>>(body, p);
        }

        private static Expression Node(ParameterExpression p, DynamicFilterInfo f)
        {
            var parts = new List<Expression>();
            if (!string.IsNullOrEmpty(f.Field)) parts.Add(Condition(p, f));
            if (f.Filters != null)
                foreach (var child in f.Filters)
                {
                    var e = Node(p, child);
                    if (e != null) parts.Add(e);
                }
            if (parts.Count == 0) return null;
            return parts.Aggregate((a, b) => f.Logic == DynamicFilterLogic.Or ? Expression.OrElse(a, b) : Expression.AndAlso(a, b));
        }

        private static List<object> Values(object value)
        {
            if (value == null) return new List<object>();
            if (value is string s) return s.Split(',').Select(x => (object)x.Trim()).ToList();
            if (value is IEnumerable e) return e.Cast<object>().Select(x => x is IConvertible ? x : (object)x.ToString()).ToList();
            return new List<object> { value };
        }

        private static Expression Condition(ParameterExpression p, DynamicFilterInfo f)
        {
            var m = Path(p, f.Field);
            var t = m.Type;
            Expression Val(object v) => Box(v, t);
            Expression Str() => t == typeof(string) ? m : Expression.Call(m, typeof(object).GetMethod("ToString"));
            MethodInfo StrMethod(string name) => typeof(string).GetMethod(name, new[] { typeof(string) });
            var text = f.Value == null ? null : Convert.ToString(f.Value is IEnumerable && f.Value is not string ? string.Join(",", Values(f.Value)) : f.Value, CultureInfo.InvariantCulture);
            switch (f.Operator)
            {
                case DynamicFilterOperator.Contains: return Expression.Call(Str(), StrMethod("Contains"), Expression.Constant(text ?? ""));
                case DynamicFilterOperator.StartsWith: return Expression.Call(Str(), StrMethod("StartsWith"), Expression.Constant(text ?? ""));
                case DynamicFilterOperator.EndsWith: return Expression.Call(Str(), StrMethod("EndsWith"), Expression.Constant(text ?? ""));
                case DynamicFilterOperator.NotContains: return Expression.Not(Expression.Call(Str(), StrMethod("Contains"), Expression.Constant(text ?? "")));
                case DynamicFilterOperator.NotStartsWith: return Expression.Not(Expression.Call(Str(), StrMethod("StartsWith"), Expression.Constant(text ?? "")));
                case DynamicFilterOperator.NotEndsWith: return Expression.Not(Expression.Call(Str(), StrMethod("EndsWith"), Expression.Constant(text ?? "")));
                case DynamicFilterOperator.Equal:
                case DynamicFilterOperator.Equals:
                case DynamicFilterOperator.Eq: return Expression.Equal(m, Val(f.Value));
                case DynamicFilterOperator.NotEqual: return Expression.NotEqual(m, Val(f.Value));
                case DynamicFilterOperator.GreaterThan: return Expression.GreaterThan(m, Val(f.Value));
                case DynamicFilterOperator.GreaterThanOrEqual: return Expression.GreaterThanOrEqual(m, Val(f.Value));
                case DynamicFilterOperator.LessThan: return Expression.LessThan(m, Val(f.Value));
                case DynamicFilterOperator.LessThanOrEqual: return Expression.LessThanOrEqual(m, Val(f.Value));
                case DynamicFilterOperator.Range:
                case DynamicFilterOperator.DateRange:
                case DynamicFilterOperator.Between:
                {
                    var vs = Values(f.Value);
                    if (vs.Count < 2) throw new Exception($"{f.Operator} on {f.Field} needs two values");
                    object from = vs[0], to = vs[1];
                    if (f.Operator == DynamicFilterOperator.DateRange)
                    {
                        var end = (DateTime)ChangeType(to, typeof(DateTime));
                        to = end.TimeOfDay == TimeSpan.Zero ? end.AddDays(1) : end;
                    }
                    var upper = f.Operator == DynamicFilterOperator.Between ? Expression.LessThanOrEqual(m, Val(to)) : Expression.LessThan(m, Val(to));
                    return Expression.AndAlso(Expression.GreaterThanOrEqual(m, Val(from)), upper);
                }
                case DynamicFilterOperator.Any:
                case DynamicFilterOperator.NotAny:
                {
                    var vs = Values(f.Value);
                    var arr = Array.CreateInstance(t, vs.Count);
                    for (var i = 0; i < vs.Count; i++) arr.SetValue(ChangeType(vs[i], t), i);
                    var contains = typeof(Enumerable).GetMethods().First(x => x.Name == "Contains" && x.GetParameters().Length == 2).MakeGenericMethod(t);
                    Expression call = Expression.Call(contains, Expression.Constant(arr, t.MakeArrayType()), m);
                    return f.Operator == DynamicFilterOperator.NotAny ? Expression.Not(call) : call;
                }
            }
            throw new NotSupportedException(f.Operator.ToString());
        }

        internal class Rebind : ExpressionVisitor
        {
            private readonly ParameterExpression _from, _to;
            public Rebind(ParameterExpression from, ParameterExpression to) { _from = from; _to = to; }
            protected override Expression VisitParameter(ParameterExpression node) => node == _from ? _to : node;
        }
    }
}
