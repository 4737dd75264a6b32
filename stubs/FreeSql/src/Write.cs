// Replacement for FreeSql (not served): IUpdate/IDelete/IInsert/IBaseRepository run as linq2db updates, deletes and inserts, with the AuditValue hook and ServerTime columns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using FreeSql.Aop;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Linq;

namespace FreeSql
{
    internal class UpdateImpl<T> : IUpdate<T> where T : class
    {
        private static readonly MethodInfo SetMethod = typeof(LinqExtensions).GetMethods().Single(m =>
            m.Name == "Set" && m.GetGenericArguments().Length == 2 && m.GetParameters().Length == 3
            && m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(IUpdatable<>)
            && m.GetParameters()[2].ParameterType.IsGenericType && m.GetParameters()[2].ParameterType.GetGenericTypeDefinition() == typeof(Expression<>)
            && m.GetParameters()[2].ParameterType.GetGenericArguments()[0].GetGenericArguments().Length == 2);

        private readonly FreeSqlOrm _orm;
        private readonly List<Expression<Func<T, bool>>> _where = new List<Expression<Func<T, bool>>>();
        private readonly List<(MemberExpression member, LambdaExpression value)> _sets = new List<(MemberExpression, LambdaExpression)>();
        private T _source;

        public UpdateImpl(FreeSqlOrm orm) { _orm = orm; }

        private void AddSet(MemberExpression member, Expression value, ParameterExpression p)
        {
            if (value.Type != member.Type) value = Expression.Convert(value, member.Type);
            _sets.Add((member, Expression.Lambda(typeof(Func<,>).MakeGenericType(typeof(T), member.Type), value, p)));
        }

        private static MemberExpression Member(LambdaExpression column) =>
            Expr.Strip(column.Body) as MemberExpression ?? throw new NotSupportedException("Set: " + column);

        public IUpdate<T> Set<TMember>(Expression<Func<T, TMember>> exp)
        {
            var p = exp.Parameters[0];
            var body = Expr.Strip(exp.Body);
            if (body is BinaryExpression eq && eq.NodeType == ExpressionType.Equal && Expr.Strip(eq.Left) is MemberExpression m && m.Expression == p)
                AddSet(m, eq.Right, p);
            else if (body is BinaryExpression && Expr.LeftMember(body, p) is MemberExpression target)
                AddSet(target, exp.Body, p);
            else
                throw new NotSupportedException("Set: " + exp);
            return this;
        }

        public IUpdate<T> Set<TMember>(Expression<Func<T, TMember>> column, TMember value)
        {
            var m = Member(column);
            AddSet(m, Expr.Box(value, m.Type), column.Parameters[0]);
            return this;
        }

        public IUpdate<T> Set<TMember>(Expression<Func<T, TMember>> column, Expression<Func<T, TMember>> exp)
        {
            AddSet(Member(column), exp.Body, exp.Parameters[0]);
            return this;
        }

        public IUpdate<T> SetSource(T source)
        {
            _source = source;
            return this;
        }

        public IUpdate<T> Where(Expression<Func<T, bool>> exp)
        {
            if (exp != null) _where.Add(exp);
            return this;
        }

        internal IUpdate<T> WhereDynamic(object dywhere) => Where(Expr.KeyWhere<T>(dywhere));

        public int ExecuteAffrows()
        {
            var meta = TableMeta.Get(typeof(T));
            var p = Expression.Parameter(typeof(T), "a");
            var sets = _sets.Select(s => ((LambdaExpression)Expression.Lambda(s.member, (ParameterExpression)s.member.Expression), s.value)).ToList();
            var assigned = new HashSet<string>(_sets.Select(s => s.member.Member.Name));
            var wheres = new List<Expression<Func<T, bool>>>(_where);
            // ServerTime columns are filled from the client's local DateTime.Now, whereas FreeSql
            // writes the database server's time function into the generated SQL.
            var now = DateTime.Now;
            foreach (var col in meta.Columns.Where(c => c.Attr.CanUpdate && !c.IsPrimary && !c.IsIdentity))
            {
                object value;
                if (_source != null)
                {
                    var old = col.Prop.GetValue(_source);
                    value = _orm.Audit(AuditValueType.Update, col, col.ServerTime ? Expr.ChangeType(now, col.Prop.PropertyType) : old);
                    if (!Equals(value, old)) col.Prop.SetValue(_source, value);
                }
                else if (col.ServerTime && !assigned.Contains(col.Prop.Name))
                    value = now;
                else
                    continue;
                var prop = Expression.Property(p, col.Prop);
                sets.Add((Expression.Lambda(prop, p), Expression.Lambda(Expr.Box(value, col.Prop.PropertyType), p)));
            }
            if (_source != null) wheres.Add(Expr.KeyWhere<T>(_source));
            if (wheres.Count == 0 || sets.Count == 0) return 0;
            return _orm.Run(dc =>
            {
                IQueryable<T> q = dc.GetTable<T>();
                foreach (var w in wheres) q = q.Where(w);
                var u = q.AsUpdatable();
                foreach (var (member, value) in sets)
                    u = (IUpdatable<T>)SetMethod.MakeGenericMethod(typeof(T), member.ReturnType).Invoke(null, new object[] { u, member, value });
                return u.Update();
            });
        }
    }

    internal class DeleteImpl<T> : IDelete<T> where T : class
    {
        private readonly FreeSqlOrm _orm;
        private readonly List<Expression<Func<T, bool>>> _where = new List<Expression<Func<T, bool>>>();

        public DeleteImpl(FreeSqlOrm orm) { _orm = orm; }

        public IDelete<T> Where(Expression<Func<T, bool>> exp)
        {
            if (exp != null) _where.Add(exp);
            return this;
        }

        public IDelete<T> WhereIf(bool condition, Expression<Func<T, bool>> exp) => condition ? Where(exp) : this;

        internal IDelete<T> WhereDynamic(object dywhere) => Where(Expr.KeyWhere<T>(dywhere));

        public int ExecuteAffrows()
        {
            if (_where.Count == 0) return 0;
            return _orm.Run(dc =>
            {
                IQueryable<T> q = dc.GetTable<T>();
                foreach (var w in _where) q = q.Where(w);
                return q.Delete();
            });
        }
    }

    internal class InsertImpl<T> : IInsert<T> where T : class
    {
        private readonly FreeSqlOrm _orm;
        private readonly List<T> _items;

        public InsertImpl(FreeSqlOrm orm, List<T> items)
        {
            _orm = orm;
            _items = items ?? new List<T>();
        }

        private long InsertOne(DataConnection dc, T item)
        {
            var meta = TableMeta.Get(typeof(T));
            // As in updates, ServerTime columns take the client's DateTime.Now here, while FreeSql
            // has the database server supply the time.
            var now = DateTime.Now;
            foreach (var col in meta.Columns.Where(c => c.Attr.CanInsert && !c.IsIdentity))
            {
                var old = col.Prop.GetValue(item);
                var value = _orm.Audit(AuditValueType.Insert, col, col.ServerTime ? Expr.ChangeType(now, col.Prop.PropertyType) : old);
                if (!Equals(value, old)) col.Prop.SetValue(item, value);
            }
            if (meta.Identity == null) return dc.Insert(item);
            var id = dc.InsertWithInt64Identity(item);
            meta.Identity.Prop.SetValue(item, Expr.ChangeType(id, meta.Identity.Prop.PropertyType));
            return id;
        }

        public int ExecuteAffrows() => _orm.Run(dc =>
        {
            var count = 0;
            foreach (var item in _items)
            {
                InsertOne(dc, item);
                count++;
            }
            return count;
        });

        public long ExecuteIdentity() => _orm.Run(dc =>
        {
            long id = 0;
            foreach (var item in _items) id = InsertOne(dc, item);
            return id;
        });
    }

    internal class Repository<T> : IBaseRepository<T> where T : class
    {
        private readonly FreeSqlOrm _orm;

        public Repository(FreeSqlOrm orm) { _orm = orm; }

        public T Insert(T entity)
        {
            _orm.Insert(entity).ExecuteAffrows();
            return entity;
        }

        public T InsertOrUpdate(T entity)
        {
            var meta = TableMeta.Get(typeof(T));
            var hasKey = meta.Primary.Count > 0 && meta.Primary.All(c => !IsEmpty(c.Prop.GetValue(entity)));
            if (hasKey && _orm.Select<T>().WhereDynamic(entity).Any())
                _orm.Update<T>().SetSource(entity).ExecuteAffrows();
            else
                _orm.Insert(entity).ExecuteAffrows();
            return entity;
        }

        private static bool IsEmpty(object v) => v == null || (v is string s && s.Length == 0) || (v.GetType().IsValueType && v.Equals(Activator.CreateInstance(v.GetType())));

        public ISelect<T> Where(Expression<Func<T, bool>> exp) => _orm.Select<T>().Where(exp);
    }
}
