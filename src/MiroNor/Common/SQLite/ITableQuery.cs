/*
 * Declares a chainable query over one record type that is also enumerable, so its rows can be
 * walked directly. Filtering, paging and ordering methods return an ITableQuery for further
 * chaining, while Delete, Count, First, FirstOrDefault and ElementAt produce values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.SQLite
{
    /// <summary>
    /// These members share names with LINQ's Enumerable extension methods, and C# binds instance
    /// methods before extensions, so calls on this interface reach these members.
    /// </summary>
    public interface ITableQuery<TRecord> : IEnumerable<TRecord>, IEnumerable
    {
        int Delete([NotNull] Expression<Func<TRecord, bool>> predicate);

        int Count();

        int Count([NotNull] Expression<Func<TRecord, bool>> predicate);

        TRecord First();

        TRecord FirstOrDefault();

        TRecord ElementAt(int index);

        ITableQuery<TRecord> Where([NotNull] Expression<Func<TRecord, bool>> predicate);

        ITableQuery<TRecord> Take(int count);

        ITableQuery<TRecord> Skip(int count);

        ITableQuery<TRecord> OrderBy<TKey>(Expression<Func<TRecord, TKey>> selector);

        ITableQuery<TRecord> OrderByDescending<TKey>(Expression<Func<TRecord, TKey>> selector);

        ITableQuery<TRecord> ThenBy<TKey>(Expression<Func<TRecord, TKey>> selector);

        ITableQuery<TRecord> ThenByDescending<TKey>(Expression<Func<TRecord, TKey>> selector);
    }
}
