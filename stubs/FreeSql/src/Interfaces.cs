// Replacement for FreeSql (not served): the called interfaces of IFreeSql and its select/update/delete/insert/repository builders.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using FreeSql.Aop;
using FreeSql.DatabaseModel;
using FreeSql.Internal.Model;

/// <summary>
/// Declares only some members of FreeSql's IFreeSql, which also has CodeFirst, GlobalFilter and
/// InsertOrUpdate. GetRepository is a member here, whereas FreeSql supplies it as an extension
/// method in its repository package.
/// </summary>
public interface IFreeSql : IDisposable
{
    FreeSql.ISelect<T1> Select<T1>() where T1 : class;
    FreeSql.ISelect<T1> Select<T1>(object dywhere) where T1 : class;
    FreeSql.ISelect<T1> Queryable<T1>() where T1 : class;
    FreeSql.IUpdate<T1> Update<T1>() where T1 : class;
    FreeSql.IUpdate<T1> Update<T1>(object dywhere) where T1 : class;
    FreeSql.IDelete<T1> Delete<T1>() where T1 : class;
    FreeSql.IDelete<T1> Delete<T1>(object dywhere) where T1 : class;
    FreeSql.IInsert<T1> Insert<T1>(T1 source) where T1 : class;
    FreeSql.IInsert<T1> Insert<T1>(List<T1> source) where T1 : class;
    FreeSql.IBaseRepository<TEntity> GetRepository<TEntity>() where TEntity : class;
    void Transaction(Action handler);
    FreeSql.IAdo Ado { get; }
    FreeSql.IDbFirst DbFirst { get; }
    FreeSql.IAop Aop { get; }
}

namespace FreeSql
{
    public interface ISelect<T1> where T1 : class
    {
        ISelect<T1> AsType(Type entityType);
        ISelect<T1> Where(Expression<Func<T1, bool>> exp);
        ISelect<T1> WhereIf(bool condition, Expression<Func<T1, bool>> exp);
        ISelect<T1> WhereDynamic(object dywhere, bool not = false);
        ISelect<T1> WhereDynamicFilter(DynamicFilterInfo filter);
        ISelect<T1> Include<TNavigate>(Expression<Func<T1, TNavigate>> navigateSelector) where TNavigate : class;
        ISelect<T1> IncludeMany<TNavigate>(Expression<Func<T1, IEnumerable<TNavigate>>> navigateSelector, Action<ISelect<TNavigate>> then = null) where TNavigate : class;
        ISelect<T1> InnerJoin<T2>(Expression<Func<T1, T2, bool>> exp) where T2 : class;
        ISelect<T1> RightJoin(Expression<Func<T1, bool>> exp);
        ISelect<T1> GroupBy<TKey>(Expression<Func<T1, TKey>> exp);
        ISelect<T1> OrderBy<TMember>(Expression<Func<T1, TMember>> column);
        ISelect<T1> OrderByDescending<TMember>(Expression<Func<T1, TMember>> column);
        ISelect<T1> OrderByPropertyName(string property, bool isAscending = true);
        ISelect<T1> OrderByRandom();
        ISelect<T1> Page(int pageNumber, int pageSize);
        ISelect<T1> ForUpdate(bool noawait = false);
        ISelect<T1> Count(out long count);
        long Count();
        decimal Sum<TMember>(Expression<Func<T1, TMember>> column);
        bool Any();
        List<T1> ToList();
        List<TReturn> ToList<TReturn>(Expression<Func<T1, TReturn>> select);
        T1 ToOne();
        TReturn ToOne<TReturn>(Expression<Func<T1, TReturn>> select);
        T1 First();
        Dictionary<TKey, TElement> ToDictionary<TKey, TElement>(Func<T1, TKey> keySelector, Func<T1, TElement> elementSelector);
    }

    public interface IUpdate<T1> where T1 : class
    {
        IUpdate<T1> Set<TMember>(Expression<Func<T1, TMember>> exp);
        IUpdate<T1> Set<TMember>(Expression<Func<T1, TMember>> column, TMember value);
        IUpdate<T1> Set<TMember>(Expression<Func<T1, TMember>> column, Expression<Func<T1, TMember>> exp);
        IUpdate<T1> SetSource(T1 source);
        IUpdate<T1> Where(Expression<Func<T1, bool>> exp);
        int ExecuteAffrows();
    }

    public interface IDelete<T1> where T1 : class
    {
        IDelete<T1> Where(Expression<Func<T1, bool>> exp);
        IDelete<T1> WhereIf(bool condition, Expression<Func<T1, bool>> exp);
        int ExecuteAffrows();
    }

    public interface IInsert<T1> where T1 : class
    {
        int ExecuteAffrows();
        long ExecuteIdentity();
    }

    public interface IBaseRepository<TEntity> where TEntity : class
    {
        TEntity Insert(TEntity entity);
        TEntity InsertOrUpdate(TEntity entity);
        ISelect<TEntity> Where(Expression<Func<TEntity, bool>> exp);
    }

    public interface IAdo
    {
        int ExecuteNonQuery(string cmdText, object parms = null);
        DataTable ExecuteDataTable(string cmdText, object parms = null);
        List<T> Query<T>(string cmdText, object parms = null);
    }

    public interface IDbFirst
    {
        List<DbTableInfo> GetTablesByDatabase(params string[] database);
    }

    public interface IAop
    {
        event EventHandler<AuditValueEventArgs> AuditValue;
    }
}
