/*
 * Synchronous table query that wraps a sqlite-net TableQuery and exposes it as an enumerable of
 * records. Builder methods compose a new sqlite-net query and return a new wrapper, leaving this
 * one unchanged, so one base query can be reused for several filters. Rows are read only when the
 * wrapper is enumerated or a terminal method such as Count, First or Delete runs, directly on the
 * caller's thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.SQLite
{
    public class TableQuery<TRecord> : ITableQuery<TRecord> where TRecord : class, new()
    {
        private readonly global::SQLite.TableQuery<TRecord> _tableQuery;

        /// <summary>
        /// Starts from the unfiltered query over the record's table.
        /// </summary>
        public TableQuery([NotNull] global::SQLite.SQLiteConnection connection) : this(connection.Table<TRecord>())
        {
        }

        private TableQuery(global::SQLite.TableQuery<TRecord> tableQuery) => _tableQuery = tableQuery;

        /// <summary>
        /// Each enumeration runs the query against the database again.
        /// </summary>
        public IEnumerator<TRecord> GetEnumerator() => _tableQuery.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public int Delete(Expression<Func<TRecord, bool>> predicate) => _tableQuery.Delete(predicate);

        public int Count() => _tableQuery.Count();

        public int Count(Expression<Func<TRecord, bool>> predicate) => _tableQuery.Count(predicate);

        /// <summary>
        /// First throws when there is no row, while FirstOrDefault returns null.
        /// </summary>
        public TRecord First() => _tableQuery.First();

        public TRecord FirstOrDefault() => _tableQuery.FirstOrDefault();

        public TRecord ElementAt(int index) => _tableQuery.ElementAt(index);

        public ITableQuery<TRecord> Where(Expression<Func<TRecord, bool>> predicate) => new TableQuery<TRecord>(_tableQuery.Where(predicate));

        /// <summary>
        /// Negative counts are clamped to zero, so Take(-1) returns no rows and Skip(-1) skips
        /// none.
        /// </summary>
        public ITableQuery<TRecord> Take(int count) => new TableQuery<TRecord>(_tableQuery.Take(count >= 0 ? count : 0));

        public ITableQuery<TRecord> Skip(int count) => new TableQuery<TRecord>(_tableQuery.Skip(count >= 0 ? count : 0));

        public ITableQuery<TRecord> OrderBy<TKey>(Expression<Func<TRecord, TKey>> selector) => new TableQuery<TRecord>(_tableQuery.OrderBy(selector));

        public ITableQuery<TRecord> OrderByDescending<TKey>(Expression<Func<TRecord, TKey>> selector) => new TableQuery<TRecord>(_tableQuery.OrderByDescending(selector));

        public ITableQuery<TRecord> ThenBy<TKey>(Expression<Func<TRecord, TKey>> selector) => new TableQuery<TRecord>(_tableQuery.ThenBy(selector));

        public ITableQuery<TRecord> ThenByDescending<TKey>(Expression<Func<TRecord, TKey>> selector) => new TableQuery<TRecord>(_tableQuery.ThenByDescending(selector));
    }
}
