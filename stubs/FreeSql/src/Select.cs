// Replacement for FreeSql (not served): ISelect<T> as a mutable query description, run as linq2db LINQ; IncludeMany loads children by key in a second query.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using FreeSql.Internal.Model;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.MySql;

namespace FreeSql
{
    internal class SelectImpl<T> : ISelect<T> where T : class
    {
        private readonly FreeSqlOrm _orm;
        private readonly List<Expression<Func<T, bool>>> _where = new List<Expression<Func<T, bool>>>();
        private readonly List<Func<DataConnection, Expression<Func<T, bool>>>> _joins = new List<Func<DataConnection, Expression<Func<T, bool>>>>();
        private readonly List<(LambdaExpression key, bool desc)> _order = new List<(LambdaExpression, bool)>();
        private readonly List<Func<IQueryable<T>, IQueryable<T>>> _include = new List<Func<IQueryable<T>, IQueryable<T>>>();
        private readonly List<Action<DataConnection, List<T>>> _includeMany = new List<Action<DataConnection, List<T>>>();
        private Func<DataConnection, IQueryable<T>> _source;
        private LambdaExpression _groupBy;
        private bool _random, _forUpdate;
        private int? _skip, _take;

        public SelectImpl(FreeSqlOrm orm) { _orm = orm; }

        [Sql.Expression("RAND()", ServerSideOnly = true, IsPure = false)]
        private static double Rand() => throw new InvalidOperationException();

        public ISelect<T> AsType(Type entityType)
        {
            // Only the table of entityType is synced; the query still reads T's table, whereas
            // FreeSql's AsType switches the query to that entity type.
            _orm.Sync(entityType);
            return this;
        }

        public ISelect<T> Where(Expression<Func<T, bool>> exp)
        {
            if (exp != null) _where.Add(exp);
            return this;
        }

        public ISelect<T> WhereIf(bool condition, Expression<Func<T, bool>> exp) => condition ? Where(exp) : this;

        public ISelect<T> WhereDynamic(object dywhere, bool not = false)
        {
            var e = Expr.KeyWhere<T>(dywhere);
            return Where(not ? Expr.Not(e) : e);
        }

        public ISelect<T> WhereDynamicFilter(DynamicFilterInfo filter) => filter == null ? this : Where(Expr.DynamicFilter<T>(filter));

        public ISelect<T> Include<TNavigate>(Expression<Func<T, TNavigate>> navigateSelector) where TNavigate : class
        {
            _include.Add(q => q.LoadWith(navigateSelector));
            return this;
        }

        public ISelect<T> IncludeMany<TNavigate>(Expression<Func<T, IEnumerable<TNavigate>>> navigateSelector, Action<ISelect<TNavigate>> then = null) where TNavigate : class
        {
            var path = new List<PropertyInfo>();
            for (var e = Expr.Strip(navigateSelector.Body); e is MemberExpression m; e = Expr.Strip(m.Expression))
                path.Insert(0, (PropertyInfo)m.Member);
            if (path.Count > 1)
            {
                var p = navigateSelector.Parameters[0];
                Expression prefix = p;
                foreach (var prop in path.Take(path.Count - 1)) prefix = Expression.Property(prefix, prop);
                var lambda = Expression.Lambda<Func<T, object>>(prefix, p);
                _include.Add(q => q.LoadWith(lambda));
            }
            _includeMany.Add((dc, list) => LoadMany(dc, list, path, then));
            return this;
        }

        private void LoadMany<TNavigate>(DataConnection dc, List<T> list, List<PropertyInfo> path, Action<ISelect<TNavigate>> then) where TNavigate : class
        {
            IEnumerable<object> owners = list;
            var ownerType = typeof(T);
            foreach (var prop in path.Take(path.Count - 1))
            {
                owners = owners.Select(o => prop.GetValue(o)).Where(o => o != null).ToList();
                ownerType = prop.PropertyType;
            }
            var ownerList = owners.Distinct().ToList();
            if (ownerList.Count == 0) return;
            var last = path[path.Count - 1];
            if (!TableMeta.Get(ownerType).Navs.TryGetValue(last.Name, out var nav))
                throw new Exception($"{ownerType.Name}.{last.Name} has no [Navigate]");
            var thisKey = nav.ThisKey;
            var otherKey = nav.OtherKey;
            var keys = ownerList.Select(o => thisKey.GetValue(o)).Where(k => k != null).Select(k => Expr.ChangeType(k, otherKey.PropertyType)).Where(k => k != null).Distinct().ToList();
            var children = new List<TNavigate>();
            if (keys.Count > 0)
            {
                var sub = (SelectImpl<TNavigate>)_orm.Select<TNavigate>();
                then?.Invoke(sub);
                sub.Where(Expr.InList<TNavigate>(otherKey, keys));
                children = sub.ToListOn(dc);
            }
            var groups = children.GroupBy(c => otherKey.GetValue(c)).ToDictionary(g => g.Key, g => g.ToList());
            foreach (var owner in ownerList)
            {
                var k = thisKey.GetValue(owner);
                var key = k == null ? null : Expr.ChangeType(k, otherKey.PropertyType);
                var items = key != null && groups.TryGetValue(key, out var g) ? new List<TNavigate>(g) : new List<TNavigate>();
                last.SetValue(owner, items);
            }
        }

        public ISelect<T> InnerJoin<T2>(Expression<Func<T, T2, bool>> exp) where T2 : class
        {
            _orm.Sync(typeof(T2));
            // The join becomes an EXISTS filter on T2, so each T row comes back at most once and
            // T2 adds no columns; FreeSql emits an INNER JOIN.
            _joins.Add(dc =>
            {
                var inner = Expression.Lambda<Func<T2, bool>>(exp.Body, exp.Parameters[1]);
                var any = Expression.Call(typeof(Queryable), nameof(Queryable.Any), new[] { typeof(T2) }, dc.GetTable<T2>().Expression, Expression.Quote(inner));
                return Expression.Lambda<Func<T, bool>>(any, exp.Parameters[0]);
            });
            return this;
        }

        // RIGHT JOIN of the navigated entity's table on the condition: one row per joined row, the navigation property filled from it.
        public ISelect<T> RightJoin(Expression<Func<T, bool>> exp)
        {
            var join = new NavJoin { From = exp.Parameters[0] };
            var on = join.Visit(exp.Body);
            _orm.Sync(join.Nav.PropertyType);
            _source = (Func<DataConnection, IQueryable<T>>)GetType().GetMethod(nameof(JoinNav), BindingFlags.NonPublic | BindingFlags.Instance)
                .MakeGenericMethod(join.Nav.PropertyType).Invoke(this, new object[] { Expression.Lambda(on, join.From, join.To), join.Nav });
            return this;
        }

        private Func<DataConnection, IQueryable<T>> JoinNav<TNavigate>(Expression<Func<T, TNavigate, bool>> on, PropertyInfo nav) where TNavigate : class
        {
            var bindings = TableMeta.Get(typeof(T)).Columns.Select(c => (MemberBinding)Expression.Bind(c.Prop, Expression.Property(on.Parameters[0], c.Prop)));
            var select = Expression.Lambda<Func<T, TNavigate, T>>(Expression.MemberInit(Expression.New(typeof(T)), bindings.Append(Expression.Bind(nav, on.Parameters[1]))), on.Parameters);
            return dc => dc.GetTable<T>().RightJoin(dc.GetTable<TNavigate>(), on, select);
        }

        // Puts a parameter of the navigated type in place of the navigation property read on the entity.
        private class NavJoin : ExpressionVisitor
        {
            public ParameterExpression From, To;
            public PropertyInfo Nav;

            protected override Expression VisitMember(MemberExpression node)
            {
                if (node.Expression != From || !TableMeta.Get(From.Type).Navs.ContainsKey(node.Member.Name)) return base.VisitMember(node);
                Nav = (PropertyInfo)node.Member;
                return To ??= Expression.Parameter(Nav.PropertyType, "b");
            }
        }

        public ISelect<T> GroupBy<TKey>(Expression<Func<T, TKey>> exp)
        {
            // The key is kept only to make ToList with a selector return distinct rows, without
            // order or paging; FreeSql groups with GROUP BY instead.
            _groupBy = exp;
            return this;
        }

        public ISelect<T> OrderBy<TMember>(Expression<Func<T, TMember>> column)
        {
            _order.Add((column, false));
            return this;
        }

        public ISelect<T> OrderByDescending<TMember>(Expression<Func<T, TMember>> column)
        {
            _order.Add((column, true));
            return this;
        }

        public ISelect<T> OrderByPropertyName(string property, bool isAscending = true)
        {
            var p = Expression.Parameter(typeof(T), "a");
            _order.Add((Expression.Lambda(Expr.Path(p, property), p), !isAscending));
            return this;
        }

        public ISelect<T> OrderByRandom()
        {
            _random = true;
            return this;
        }

        public ISelect<T> Page(int pageNumber, int pageSize)
        {
            _skip = Math.Max(0, pageNumber - 1) * pageSize;
            _take = pageSize;
            return this;
        }

        public ISelect<T> ForUpdate(bool noawait = false)
        {
            _forUpdate = true;
            return this;
        }

        private IQueryable<T> Build(DataConnection dc, bool full)
        {
            IQueryable<T> q = _source?.Invoke(dc) ?? dc.GetTable<T>();
            foreach (var w in _where) q = q.Where(w);
            foreach (var j in _joins) q = q.Where(j(dc));
            if (!full) return q;
            var first = true;
            foreach (var (key, desc) in _order)
            {
                var name = first ? (desc ? "OrderByDescending" : "OrderBy") : (desc ? "ThenByDescending" : "ThenBy");
                q = q.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), name, new[] { typeof(T), key.ReturnType }, q.Expression, Expression.Quote(key)));
                first = false;
            }
            if (_random) q = first ? q.OrderBy(a => Rand()) : ((IOrderedQueryable<T>)q).ThenBy(a => Rand());
            if (_skip > 0) q = q.Skip(_skip.Value);
            if (_take.HasValue) q = q.Take(_take.Value);
            if (_forUpdate) q = q.AsMySql().SubQueryHint(MySqlHints.SubQuery.ForUpdate);
            return q;
        }

        internal List<T> ToListOn(DataConnection dc, int? take = null)
        {
            var q = Build(dc, true);
            foreach (var inc in _include) q = inc(q);
            if (take.HasValue) q = q.Take(take.Value);
            var list = q.ToList();
            foreach (var load in _includeMany) load(dc, list);
            return list;
        }

        public ISelect<T> Count(out long count)
        {
            count = Count();
            return this;
        }

        public long Count() => _orm.Run(dc => Build(dc, false).LongCount());

        public decimal Sum<TMember>(Expression<Func<T, TMember>> column)
        {
            var lambda = Expression.Lambda<Func<T, decimal?>>(Expression.Convert(column.Body, typeof(decimal?)), column.Parameters);
            return _orm.Run(dc => Build(dc, false).Sum(lambda) ?? 0m);
        }

        public bool Any() => _orm.Run(dc => Build(dc, false).Any());

        public List<T> ToList() => _orm.Run(dc => ToListOn(dc));

        public List<TReturn> ToList<TReturn>(Expression<Func<T, TReturn>> select) => _orm.Run(dc =>
            _groupBy != null ? Build(dc, false).Select(select).Distinct().ToList() : Build(dc, true).Select(select).ToList());

        public T ToOne() => _orm.Run(dc => ToListOn(dc, 1).FirstOrDefault());

        public TReturn ToOne<TReturn>(Expression<Func<T, TReturn>> select) => _orm.Run(dc => Build(dc, true).Select(select).Take(1).ToList().FirstOrDefault());

        public T First() => ToOne();

        public Dictionary<TKey, TElement> ToDictionary<TKey, TElement>(Func<T, TKey> keySelector, Func<T, TElement> elementSelector) => ToList().ToDictionary(keySelector, elementSelector);
    }
}
