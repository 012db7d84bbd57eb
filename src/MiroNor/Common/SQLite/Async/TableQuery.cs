/*
 * Async table query that wraps one sqlite-net TableQuery and uses a parent SQLiteSyncContext, so
 * its operations are queued on the owning connection's pipeline. Builder methods such as Where,
 * Take and OrderBy only compose a new sqlite-net query and return a new wrapper whose parent is
 * this one. The database is read or changed only when an Async method runs its lambda in the
 * queue, and chains of any length forward MakeAsync up to the connection that created the first
 * query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.SQLite.Async
{
    class TableQuery<TRecord> : SQLiteSyncContext, ITableQuery<TRecord> where TRecord : class, new()
    {
        private readonly global::SQLite.TableQuery<TRecord> _tableQuery;

        /// <summary>
        /// Builds the unfiltered query over the record's table and makes the given context the
        /// parent.
        /// </summary>
        public TableQuery([NotNull] SQLiteSyncContext context, [NotNull] global::SQLite.SQLiteConnection connection) : this(context, connection.Table<TRecord>())
        {
        }

        private TableQuery([NotNull] SQLiteSyncContext context, global::SQLite.TableQuery<TRecord> tableQuery) : base(context) => _tableQuery = tableQuery;

        /// <summary>
        /// The explicit IList type argument makes MakeAsync return Task&lt;IList&lt;TRecord&gt;&gt;
        /// rather than inferring a List result. The rows are fully read inside the queued action.
        /// </summary>
        public Task<IList<TRecord>> ToListAsync(CancellationToken token) => MakeAsync<IList<TRecord>>(() => _tableQuery.ToList(), token);

        public Task<int> DeleteAsync(Expression<Func<TRecord, bool>> predicate, CancellationToken token) => MakeAsync(() => _tableQuery.Delete(predicate), token);

        public Task<int> CountAsync(CancellationToken token) => MakeAsync(() => _tableQuery.Count(), token);

        public Task<int> CountAsync(Expression<Func<TRecord, bool>> predicate, CancellationToken token) => MakeAsync(() => _tableQuery.Count(predicate), token);

        /// <summary>
        /// When the result is empty, First throws and the context turns that into a faulted task;
        /// FirstOrDefaultAsync yields null instead.
        /// </summary>
        public Task<TRecord> FirstAsync(CancellationToken token) => MakeAsync(() => _tableQuery.First(), token);

        public Task<TRecord> FirstOrDefaultAsync(CancellationToken token) => MakeAsync(() => _tableQuery.FirstOrDefault(), token);

        /// <summary>
        /// The index is passed through unchanged, unlike the clamped counts of Take and Skip.
        /// </summary>
        public Task<TRecord> ElementAtAsync(int index, CancellationToken token) => MakeAsync(() => _tableQuery.ElementAt(index), token);

        public ITableQuery<TRecord> Where(Expression<Func<TRecord, bool>> predicate) => new TableQuery<TRecord>(this, _tableQuery.Where(predicate));

        /// <summary>
        /// Negative counts become zero, so Take(-3) becomes Take(0) and yields no rows, while
        /// Skip(-3) becomes Skip(0) and skips none.
        /// </summary>
        public ITableQuery<TRecord> Take(int count) => new TableQuery<TRecord>(this, _tableQuery.Take(count >= 0 ? count : 0));

        public ITableQuery<TRecord> Skip(int count) => new TableQuery<TRecord>(this, _tableQuery.Skip(count >= 0 ? count : 0));

        public ITableQuery<TRecord> OrderBy<TKey>(Expression<Func<TRecord, TKey>> selector) => new TableQuery<TRecord>(this, _tableQuery.OrderBy(selector));

        public ITableQuery<TRecord> OrderByDescending<TKey>(Expression<Func<TRecord, TKey>> selector) => new TableQuery<TRecord>(this, _tableQuery.OrderByDescending(selector));

        public ITableQuery<TRecord> ThenBy<TKey>(Expression<Func<TRecord, TKey>> selector) => new TableQuery<TRecord>(this, _tableQuery.ThenBy(selector));

        public ITableQuery<TRecord> ThenByDescending<TKey>(Expression<Func<TRecord, TKey>> selector) => new TableQuery<TRecord>(this, _tableQuery.ThenByDescending(selector));
    }
}
